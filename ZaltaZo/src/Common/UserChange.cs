/*
 * Carries one account change request as plain properties with no logic. The string fields start
 * empty, while Logged and ProfilePublicChanged start null until a caller sets them.
 */
namespace ZaltaZo.Common
{
    /// <summary>
    /// Change of account data; Operation 1 identifier, 2 e-mail, 3 country and phone, 4 password, 5
    /// delete the account.
    /// </summary>
    public class UserChange
    {
        public UserLogged Logged { get; set; }
        /// <summary>
        /// Nothing here limits this to the values 1 to 5, and it is 0 when left unset.
        /// </summary>
        public int Operation { get; set; }
        public UserProfile ProfilePublicChanged { get; set; }
        public string IdentifierOld { get; set; } = string.Empty;
        public string IdentifierNew { get; set; } = string.Empty;
        public string EmailOld { get; set; } = string.Empty;
        public string EmailNew { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string PhoneNumber1 { get; set; } = string.Empty;
        public string PasswordOld { get; set; } = string.Empty;
        public string PasswordNew { get; set; } = string.Empty;
    }
}
