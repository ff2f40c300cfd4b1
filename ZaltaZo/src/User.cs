/*
 * A user account stored in the SQLite table Users and keyed by KeyUser. Identifier, Email, Country
 * and PhoneNumber1 normalize on every assignment: null becomes an empty string and other values
 * are trimmed. So these four are never null and carry no leading or trailing whitespace. The
 * remaining fields are plain auto-properties with defaults.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using SkiaSharp;
using SQLite;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace ZaltaZo
{
    [Table("Users")]
    public class User : ObservableObject
    {
        [JsonIgnore]
        public const string NameTable = "Users";
        [PrimaryKey]
        public string KeyUser { get; set; }

        private string _identifier = string.Empty;
        public string Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                // Example: "  abc " is stored as "abc" and null as "". Values that Json.NET or
                // SQLite-net load through this setter are normalized in the same way.
                SetProperty(ref _identifier, value == null ? string.Empty : value.Trim());
            }
        }
        private string _email = string.Empty;

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                SetProperty(ref _email, value == null ? string.Empty : value.Trim());
            }
        }
        /// <summary>
        /// These defaults apply to a newly constructed User: an empty Code, IsLoginStep 2 and
        /// IsValidCode false.
        /// </summary>
        public string Code { get; set; } = string.Empty;
        public string CodeInstall { get; set; }
        public int IsLoginStep { get; set; } = 2;
        public string Password { get; set; }
        public string Token { get; set; }
        public string Platform { get; set; }
        public string Tags { get; set; }
        public bool IsValidCode { get; set; } = false;
        public string Name1 { get; set; } = string.Empty;
        public string Name2 { get; set; } = string.Empty;

        private string _country = string.Empty;
        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                SetProperty(ref _country, value == null ? string.Empty : value.Trim());
            }
        }

        private string _phoneNumber1 = string.Empty;
        public string PhoneNumber1
        {
            get
            {
                return _phoneNumber1;
            }
            set
            {
                SetProperty(ref _phoneNumber1, value == null ? string.Empty : value.Trim());
            }
        }

        public string PhotoUser { get; set; }= string.Empty;
        public string Comments { get; set; }= string.Empty;

        /// <summary>
        /// Kept as free text, and nothing here parses or checks the date format.
        /// </summary>
        public string BirthdayDate { get; set; } = string.Empty;
      
        /// <summary>
        /// Nullable, so it stays null until a date is assigned.
        /// </summary>
        public DateTime? DateControlAlarms { get; set; }
        public bool ChangePassword { get; set; }

    }
}
