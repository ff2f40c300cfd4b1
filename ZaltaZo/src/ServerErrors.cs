/*
 * Holds one display text per known server error, each starting as an empty string, and
 * GetTextError turns a code string into one of them.
 */
namespace ZaltaZo
{
    /// <summary>
    /// Texts of the errors the server answers with, in the current culture, and the mapping of its
    /// error codes to them.
    /// </summary>
    public class ServerErrors
    {
        /// <summary>
        /// Texts default to empty, so a known code returns an empty string until its text is set.
        /// </summary>
        public string ServerInvalidUserText { get; set; } = string.Empty;
        public string ServerExceptionText { get; set; } = string.Empty;
        public string ServerVersionInvalideText { get; set; } = string.Empty;
        public string UserNotConnectedText { get; set; } = string.Empty;
        public string ServerIncompleteInstallationText { get; set; } = string.Empty;
        public string ServerRepeatEmailText { get; set; } = string.Empty;
        public string ServerRepeatUserText { get; set; } = string.Empty;
        public string ServerInfoIcompleteText { get; set; } = string.Empty;
        public string ServerUserNotFoundText { get; set; } = string.Empty;
        public string ServerUpdateObjectMetFaildText { get; set; } = string.Empty;
        public string ServerCodeNotValidText { get; set; } = string.Empty;
        public string ServerUserEmailNotAuthoText { get; set; } = string.Empty;
        public string ServerCodeNotValid_NewCodeText { get; set; } = string.Empty;

        /// <summary>
        /// Text of a server error code; an unknown code gives the exception text followed by the
        /// code.
        /// </summary>
        public string GetTextError(string code)
        {
            // Codes match as exact strings, so "01" or " 1" are not code 1 and fall to the
            // default.
            switch (code)
            {
                case "1": return ServerInvalidUserText;
                // Code 2 shares its text with the default case; only the default appends the code.
                case "2": return ServerExceptionText;
                case "3": return ServerVersionInvalideText;
                case "4": return UserNotConnectedText;
                case "5": return ServerIncompleteInstallationText;
                case "6": return ServerRepeatEmailText;
                case "7": return ServerRepeatUserText;
                case "8": return ServerInfoIcompleteText;
                case "9": return ServerUserNotFoundText;
                case "10": return ServerUpdateObjectMetFaildText;
                case "11": return ServerCodeNotValidText;
                case "12": return ServerUserEmailNotAuthoText;
                case "13": return ServerCodeNotValid_NewCodeText;
                // A null code also lands here, and string concatenation treats null as empty, so
                // it returns ServerExceptionText alone. Code "14" with ServerExceptionText "Error
                // " gives "Error 14", and with the text still empty it gives just "14".
                default: return ServerExceptionText + code;
            }
        }
    }
}
