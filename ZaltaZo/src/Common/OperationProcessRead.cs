namespace ZaltaZo.Common
{
    /// <summary>
    /// Receipt of an object the user sent: it was received or read. KeyObject is the message key,
    /// or "KeyMembers;KeyUser" for a member.
    /// </summary>
    public class OperationProcessRead
    {
        /// <summary>
        /// States of a receipt, the same numbers as Message.State.
        /// </summary>
        public static class OperationProcessReadState
        {
            /// <summary>Received by the other device.</summary>
            public const int Received = 2;
            /// <summary>Read by the other user.</summary>
            public const int Readed = 3;
        }

        public string KeyEntryServer { get; set; } = string.Empty;
        public string ObjectName { get; set; } = string.Empty;
        public string KeyObject { get; set; } = string.Empty;
        public int State { get; set; }
    }
}
