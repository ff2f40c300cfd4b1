/*
 * Holds one user profile as plain properties with no logic. Every string starts empty and Logged
 * starts null, so code reading Logged must check it first.
 */
namespace ZaltaZo.Common
{
    /// <summary>
    /// Profile of a user as the server keeps it; KeyUserProfile is "KeyUser_IdProfile".
    /// </summary>
    public class UserProfile
    {
        public UserLogged Logged { get; set; }
        /// <summary>
        /// In the summary's form, user key "ab" with profile id "3" gives "ab_3"; this class
        /// neither builds nor checks that form.
        /// </summary>
        public string KeyUserProfile { get; set; } = string.Empty;
        /// <summary>
        /// This JSON text sits beside the separate fields, and nothing in this class keeps the two
        /// in step.
        /// </summary>
        public string JsonUserProfile { get; set; } = string.Empty;
        public string ObjectName { get; set; } = string.Empty;
        public string Identifier { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Names { get; set; } = string.Empty;
        public string Surnames { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string BirthdayDate { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string PostalCode { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string PhoneNumber1 { get; set; } = string.Empty;
        public string PhoneNumber2 { get; set; } = string.Empty;
        public string PhoneNumber3 { get; set; } = string.Empty;
        public string PhotoUser { get; set; } = string.Empty;
        public string Comments { get; set; } = string.Empty;
    }
}
