/*
 * Carries account fields both ways as a plain property bag with no logic of its own. Every string
 * starts as an empty string rather than null, so an unset field reads as empty, and the one bool
 * starts false.
 */
namespace ZaltaZo.Common
{
    /// <summary>
    /// Account data sent to register, log in or validate, and the server's reply; MessageError is
    /// empty on success.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Starts empty, so a freshly built reply reads as a success until something fills this in.
        /// </summary>
        public string MessageError { get; set; } = string.Empty;
        public string KeyUser { get; set; } = string.Empty;
        public string Identifier { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string CodeInstall { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string CultureTxt { get; set; } = string.Empty;
        public string TextCodeValidation { get; set; } = string.Empty;
        public string Name1 { get; set; } = string.Empty;
        public string Name2 { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string PhoneNumber1 { get; set; } = string.Empty;
        public string Comments { get; set; } = string.Empty;
        public string Tags { get; set; } = string.Empty;
        public string PhotoUser { get; set; } = string.Empty;
        public string Platform { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
        public string BirthdayDate { get; set; } = string.Empty;
        /// <summary>
        /// Unset, this is false.
        /// </summary>
        public bool IsProduction { get; set; }
    }
}
