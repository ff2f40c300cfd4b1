namespace ZaltaZo.Common
{
    /// <summary>
    /// Validation of the e-mail code, with the personal group and its admin member to create.
    /// </summary>
    public class ValidCode
    {
        public UserLogged Logged { get; set; }
        public string Code { get; set; } = string.Empty;
        public bool ReSendCode { get; set; }
        public string KeyGroup { get; set; } = string.Empty;
        public string JsonMyGroup { get; set; } = string.Empty;
        public string JsonGroupMember { get; set; } = string.Empty;
        public string PhotoUser { get; set; } = string.Empty;
        public string TextCodeValidation { get; set; } = string.Empty;
        public string EmailUser { get; set; } = string.Empty;
    }
}
