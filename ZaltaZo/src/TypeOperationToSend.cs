namespace ZaltaZo
{
    /// <summary>
    /// Values of GroupMember.TypeOperation.
    /// </summary>
    public static class TypeOperationToSend
    {
        /// <summary>The member is added or modified.</summary>
        public const int OperationInsert = 1;
    }
}
