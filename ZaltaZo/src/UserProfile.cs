/*
 * Holds one user's or contact's profile as a row of the UserProfiles table, as JSON and as a
 * change-notifying object that pages bind to. Most text setters trim their value and store empty
 * for null before handing it to the base class's SetProperty. Derived read-only values
 * (BlockedDescription, DescriptionText, IsBlockedContact) have no fields of their own, so the
 * setters of Nickname, Blocked and BlockedBy raise their notifications. SetKey and SetFromFullKey
 * keep Key, KeyUser and IdProfile in step. CopyDataCommon and GetUserProfileLocalFromServer
 * convert to and from the server's UserProfile, and CopyData merges another local profile in.
 * IsContact and ViewCommand read shared state and navigation held on AppShellViewModel.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using SkiaSharp;
using SQLite;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Profile of a user or of a contact; Key is KeyUser and IdProfile joined by "_".
    /// </summary>
    [Table("UserProfiles")]
    public class UserProfile : ObservableObject, ISelected
    {
        /// <summary>
        /// Same text as the Table attribute on the class, for code that needs the table name as a
        /// string.
        /// </summary>
        [JsonIgnore]
        public const string NameTable = "UserProfiles";
        /// <summary>
        /// Starts empty rather than null, which is what lets CopyData recognise a profile whose key
        /// was never set.
        /// </summary>
        [PrimaryKey]
        public string Key { get; set; } = string.Empty;
        /// <summary>
        /// Indexed column that is not trimmed or defaulted; it stays null until SetKey,
        /// SetFromFullKey or CopyData sets it, and IsContact then treats the profile as not a
        /// contact.
        /// </summary>
        [Indexed]
        public string KeyUser { get; set; }

        private string _idProfile = string.Empty;
        public string IdProfile
        {
            get
            {
                return _idProfile;
            }
            set
            {
                SetProperty(ref _idProfile, value == null ? string.Empty : value.Trim());
            }
        }

        /// <summary>
        /// Sets both parts and builds the key from them, so keyUser "42" and idProfile "1" give Key
        /// "42_1".
        /// </summary>
        public void SetKey(string keyUser, string idProfile)
        {
            // A null idProfile ends up as empty, because the IdProfile setter turns null into
            // empty.
            KeyUser = keyUser; IdProfile = idProfile;
            // Reads IdProfile back after its setter trimmed it, so idProfile " 1" still gives
            // "42_1". keyUser is used as given, and a null keyUser gives "_1".
            Key = KeyUser + "_" + IdProfile;
        }
        /// <summary>
        /// Opposite of SetKey: splits a full key back into its parts and keeps the key as given.
        /// </summary>
        public void SetFromFullKey(string keyUserProfile)
        {
            // Key keeps the text exactly as passed, while IdProfile is trimmed, so "42_ 1" stores
            // Key "42_ 1" with IdProfile "1".
            Key = keyUserProfile;
            KeyUser = GetKeyUser(keyUserProfile);
            IdProfile = GetIdProfile(keyUserProfile);
        }
        /// <summary>
        /// Text before the first "_", so "42_1" gives "42". With no "_", or a "_" in first place,
        /// the whole key is returned. A null key throws.
        /// </summary>
        public static string GetKeyUser(string keyProfile)
        {
            // Only the first "_" splits, so "a_b_1" gives KeyUser "a" and IdProfile "b_1".
            int pos = keyProfile.IndexOf("_");
            // pos > 0 rules out both -1, when there is no "_", and 0, when the key starts with
            // "_"; in both cases the key gets no user part.
            if (pos > 0)
            {
                return keyProfile.Substring(0, pos);
            }

            return keyProfile;

        }
        /// <summary>
        /// Text after the first "_", so "42_1_x" gives "1_x". With no "_", or a "_" in first place,
        /// it is empty.
        /// </summary>
        public static string GetIdProfile(string keyProfile)
        {
            int pos = keyProfile.IndexOf("_");
            if (pos > 0)
            {
                return keyProfile.Substring(pos + 1);
            }

            return string.Empty;

        }
        /// <summary>
        /// Plain auto-property with no trimming and no change notification; after changing it, call
        /// AssignPhotoUserLocal to refresh PhotoUserLocal.
        /// </summary>
        public string PhotoUser { get; set; }

        /// <summary>
        /// Like the other trimmed text fields below, setting null stores empty, so readers never
        /// get null from this property.
        /// </summary>
        private string _identifier = string.Empty;
        public string Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                SetProperty(ref _identifier, value == null ? string.Empty : value.Trim());
            }
        }
        private string _email=string.Empty;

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

        private string _name = string.Empty;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value == null ? string.Empty : value.Trim());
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
        private string _phoneNumber2 = string.Empty;
        public string PhoneNumber2
        {
            get
            {
                return _phoneNumber2;
            }
            set
            {
                SetProperty(ref _phoneNumber2, value == null ? string.Empty : value.Trim());
            }
        }
        private string _phoneNumber3 = string.Empty;
        public string PhoneNumber3
        {
            get
            {
                return _phoneNumber3;
            }
            set
            {
                SetProperty(ref _phoneNumber3, value == null ? string.Empty : value.Trim());
            }
        }
        private string _address = string.Empty;
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                SetProperty(ref _address, value == null ? string.Empty : value.Trim());
            }
        }
        private string _city = string.Empty;
        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                SetProperty(ref _city, value == null ? string.Empty : value.Trim());
            }
        }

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

        private string _postalCode = string.Empty;
        public string PostalCode
        {
            get
            {
                return _postalCode;
            }
            set
            {
                SetProperty(ref _postalCode, value == null ? string.Empty : value.Trim());
            }
        }
        private string _description = string.Empty;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                SetProperty(ref _description, value == null ? string.Empty : value.Trim());
            }
        }
        private string _comments = string.Empty;
        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                SetProperty(ref _comments, value == null ? string.Empty : value.Trim());
            }
        }

        /// <summary>
        /// Unlike the other text fields, the birthday is neither trimmed nor turned from null into
        /// empty.
        /// </summary>
        private string _birthdayDate = string.Empty;
        public string BirthdayDate {
            get
            {
                return _birthdayDate;
            }
            set
            {
                // The value goes in as given, so null from CopyData or from the server form is
                // stored as null.
                SetProperty(ref _birthdayDate, value);
            }
        }
        private string _names = string.Empty;

        public string Names
        {
            get
            {
                return _names;
            }
            set
            {
                SetProperty(ref _names, value == null ? string.Empty : value.Trim());
            }
        }

        private string _surnames= string.Empty;

        public string Surnames
        {
            get
            {
                return _surnames;
            }
            set
            {
                SetProperty(ref _surnames, value == null ? string.Empty : value.Trim());
            }
        }
        /// <summary>
        /// Kept as a table column but left out of JSON, and it is not part of CopyDataCommon's
        /// server form.
        /// </summary>
        private string _nickname = string.Empty;
        [JsonIgnore]
        public string Nickname
        {
            get
            {
                return _nickname;
            }
            // The lower-case search copy and DescriptionText are refreshed only when the value
            // changes. The value is compared before trimming, so setting " a" on a stored "a"
            // still runs the update.
            set
            {
                if (_nickname != value)
                {
                    SetProperty(ref _nickname, value == null ? string.Empty : value.Trim());
                    // Derived from the trimmed value just stored in _nickname, not from the raw
                    // value.
                    NicknameToSearch = FuncUtil.GetDescriptionToLower(_nickname);
                    // DescriptionText reads _nickname and has no setter of its own, so this is the
                    // only notification it gets.
                    NotifyPropertyChanged(nameof(DescriptionText));
                }
            }
        }
        /// <summary>
        /// Filled by the Nickname setter. Being a column, it is stored next to the nickname it came
        /// from.
        /// </summary>
        private string _nicknameToSearch = string.Empty;
        [JsonIgnore]
        public string NicknameToSearch
        {
            get
            {
                return _nicknameToSearch;
            }
            set
            {
                SetChange(ref _nicknameToSearch, value);
               
            }
        }
        /// <summary>
        /// Stored in the table but not in JSON, and not sent by CopyDataCommon.
        /// </summary>
        private string _referencesContact = string.Empty;
        [JsonIgnore]
        public string ReferencesContact
        {
            get
            {
                return _referencesContact;
            }
            set
            {
                SetProperty(ref _referencesContact, value == null ? string.Empty : value.Trim());
            }
        }
        /// <summary>
        /// Local-only flag: a table column, but excluded from JSON and from the server form.
        /// </summary>
        private bool _blocked = false;
        [JsonIgnore]
        public bool Blocked
        {
            get
            {
                return _blocked;
            }
            // A change to either block flag must also refresh the two flags derived from both.
            set
            {

                if (_blocked != value)
                {
                    SetProperty(ref _blocked, value);
                    // Both derived flags are marked Ignore and computed on read, so they only
                    // refresh when the views are told.
                    NotifyPropertyChanged(nameof(BlockedDescription));
                    NotifyPropertyChanged(nameof(IsBlockedContact));
                }

            }
        }
        private bool _blockedBy = false;
        [JsonIgnore]
        public bool BlockedBy
        {
            get
            {
                return _blockedBy;
            }
            set
            {

                if (_blockedBy != value)
                {
                    SetChange(ref _blockedBy, value);
                    NotifyPropertyChanged(nameof(BlockedDescription));
                    NotifyPropertyChanged(nameof(IsBlockedContact));
                }

            }
        }

        /// <summary>
        /// Starts true on a new object, including one built by GetUserProfileLocalFromServer,
        /// because the server form has no such field.
        /// </summary>
        private bool _sendFolders = true;
        [JsonIgnore]
        public bool SendFolders
        {
            get
            {
                return _sendFolders;
            }
            set
            {
                SetProperty(ref _sendFolders, value);
            }
        }
        [Ignore]
        [JsonIgnore]
        public string BlockedDescription
        {
            // Blocked alone gives UserBlocked, BlockedBy alone gives UserBlockedBy, and both give
            // the two joined by a space.
            get
            {
                string blockedDesc = String.Empty;
                if (_blocked)
                {
                    blockedDesc = AppResources.UserBlocked;
                }
                if (_blockedBy)
                {
                    // Tests the text rather than _blocked, so if the UserBlocked resource is empty
                    // no leading space is added.
                    if (string.IsNullOrEmpty(blockedDesc))
                    {
                        blockedDesc = AppResources.UserBlockedBy;
                    }
                    else
                    {
                        blockedDesc = blockedDesc+" "+ AppResources.UserBlockedBy;
                    }

                }
                return blockedDesc;
            }
        }

        /// <summary>
        /// Held as text and starting at "1". Ignore and JsonIgnore keep it out of the table and
        /// JSON, so it lives only on the object.
        /// </summary>
        private string _isSelected = "1";
        [Ignore]
        [JsonIgnore]
        public string IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                SetPropertyInterface(ref _isSelected, value);
            }
        }
        private string _isSelectedItem = "1";
        [Ignore]
        [JsonIgnore]
        public string IsSelectedItem
        {
            get
            {
                return _isSelectedItem;
            }

            set
            {
                SetPropertyInterface(ref _isSelectedItem, value);
            }
        }
        [Ignore]
        [JsonIgnore]
        public string DescriptionText
        {
            get
            {
                // An empty nickname falls back to the resource text ProfileWithoutText, so a list
                // never shows a blank entry.
                if (string.IsNullOrEmpty(_nickname))
                {
                    return AppResources.ProfileWithoutText;

                }
                return _nickname;
            }
        }
        /// <summary>
        /// Not stored or serialised; a fresh or reloaded object always starts unchecked.
        /// </summary>
        private bool _isChecked;
   
        [Ignore]
        [JsonIgnore]
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetPropertyInterface(ref _isChecked, value);

            }
        }

        /// <summary>
        /// Profile "1" is the default profile of a user.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsProfileDefault
        {
            get
            {
                // Exact text compare against the trimmed IdProfile, so " 1" counts as the default
                // profile and "01" does not.
                return IdProfile == "1";
            }
        }
        /// <summary>
        /// A contact is a profile of a user other than the current one. It is false when KeyUser is
        /// empty or when there is no database instance.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsContact
        {
            get
            {
                // Evaluated on every read, so the answer follows whichever user is current in the
                // shared database instance at that moment.
                if (!string.IsNullOrEmpty(KeyUser))
                {
                    if (AppShellViewModel.DatabaseInstance != null)
                    {
                        if (KeyUser != AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Blocked in either direction counts only for contacts, never for the user's own profiles.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsBlockedContact
        {
            get
            {
                // IsContact is consulted only when a flag is set, so unblocked profiles never read
                // the database instance here.
                if ((_blocked == true) || (_blockedBy == true))
                {
                    if (IsContact)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Device path of the image to show, filled by AssignPhotoUserLocal; not stored or
        /// serialised.
        /// </summary>
        private string _photUserLocal = String.Empty;
        [Ignore]
        [JsonIgnore]
        public string PhotoUserLocal {
            get
            {
                return _photUserLocal;
            }
            set
            {
                SetPropertyInterface(ref _photUserLocal, value);
            }
        }

        /// <summary>
        /// Display values only, excluded from the table and JSON; this class never sets them
        /// itself.
        /// </summary>
        private int _members;
        [Ignore]
        [JsonIgnore]
        public int Members
        {
            get
            {
                return _members;
            }
            set
            {
                SetPropertyInterface(ref _members, value);
            }
        }
        private string _membersTxt = String.Empty;
        [Ignore]
        [JsonIgnore]
        public string MembersTxt
        {
            get
            {
                return _membersTxt;
            }
            set
            {
                SetPropertyInterface(ref _membersTxt, value);
            }
        }

        /// <summary>
        /// Points to the local image file for PhotoUser, or to the default image when there is no
        /// photo or the file is not there. reinit clears the value first, which raises a change
        /// even when the path ends up the same.
        /// </summary>
        public void AssignPhotoUserLocal(bool reinit)
        {
            if (reinit)
            {
                PhotoUserLocal = string.Empty;
            }
            if (!String.IsNullOrEmpty(PhotoUser))
            {
                // Joins the images directory with the stored file name, so PhotoUser "p.jpg"
                // points at p.jpg in that directory. If PhotoUser is a rooted path, Path.Combine
                // returns it unchanged.
                PhotoUserLocal = Path.Combine(GroupNewViewModel.DirectoryImages(), PhotoUser);
                // The combined path is assigned before the existence check, so a missing file
                // leads to two assignments, the second being the default image.
                if (!File.Exists(PhotoUserLocal))
                {
                    PhotoUserLocal = UserPhotoViewModel.IMAGE_DEFAULT;
                }

            }
            else
            {
                PhotoUserLocal = UserPhotoViewModel.IMAGE_DEFAULT;
            }
           
        }
        /// <summary>
        /// Copies only into the same profile, or into an empty one, which then takes over the
        /// other's key. A different non-empty key makes this do nothing.
        /// </summary>
        public void CopyData(UserProfile userNew)
        {
            // Equal keys, including two empty ones, go straight to the copy. With this Key "" and
            // userNew.Key "42_1" this takes over "42_1"; with this "42_1" and userNew "42_2"
            // nothing changes.
            if (Key != userNew.Key)
            {
                if (string.IsNullOrEmpty(Key))
                {
                    Key = userNew.Key;
                    // The parts are copied directly instead of through SetKey, so Key stays
                    // exactly userNew.Key even if it would not rebuild the same way.
                    IdProfile = userNew.IdProfile;
                    KeyUser = userNew.KeyUser;
                }
                else
                {
                    return;
                }
            }
            // Every assignment goes through the property setters, so trimming applies again and
            // the Nickname and block setters raise their derived notifications.
            Address = userNew.Address;
            BirthdayDate = userNew.BirthdayDate;
            City = userNew.City;
            Comments = userNew.Comments;
            Country = userNew.Country;
            Description = userNew.Description;
            Email = userNew.Email;
            Identifier = userNew.Identifier;
            Name = userNew.Name;
            Names = userNew.Names;
            PhoneNumber1 = userNew.PhoneNumber1;
            PhoneNumber2 = userNew.PhoneNumber2;
            PhoneNumber3 = userNew.PhoneNumber3;
            PhotoUser = userNew.PhotoUser;
            PostalCode = userNew.PostalCode;
            Surnames = userNew.Surnames;
            Nickname = userNew.Nickname;
            ReferencesContact = userNew.ReferencesContact;
            Blocked = userNew.Blocked;
            BlockedBy = userNew.BlockedBy;
            SendFolders = userNew.SendFolders;
            IsVisibleCancel = userNew.IsVisibleCancel;
            // Runs last, after PhotoUser has been copied, so the path reflects the new photo;
            // reinit forces a change even when the path is the same.
            AssignPhotoUserLocal(true);
        }

        /// <summary>
        /// Builds the server form; local-only fields such as Nickname, blocked flags and
        /// SendFolders are not sent.
        /// </summary>
        public ZaltaZo.Common.UserProfile CopyDataCommon()
        {
            // KeyUserProfile gets the full key. GetUserProfileLocalFromServer splits it again, so
            // "42_1" comes back as KeyUser "42" and IdProfile "1".
            ZaltaZo.Common.UserProfile userProfile = new Common.UserProfile
            {
                Address = Address,
                Email = Email,
                BirthdayDate = BirthdayDate,
                City = City,
                Comments = Comments,
                Country = Country,
                Description = Description,
                Name = Name,
                PhoneNumber1 = PhoneNumber1,
                PhoneNumber2 = PhoneNumber2,
                PhoneNumber3 = PhoneNumber3,
                PhotoUser = PhotoUser,
                PostalCode = PostalCode,
                Identifier = Identifier,
                Names = Names,
                Surnames = Surnames,
                KeyUserProfile = Key
            };
            return userProfile;
        }
        /// <summary>
        /// Builds a local profile from the server form. KeyUser and IdProfile come from splitting
        /// KeyUserProfile, so that key must have the "KeyUser_IdProfile" form.
        /// </summary>
        public static UserProfile GetUserProfileLocalFromServer(ZaltaZo.Common.UserProfile result)
        {
            // The initializer uses the setters, so server text is trimmed and null becomes empty,
            // except BirthdayDate. Local-only fields keep their defaults: Nickname empty, Blocked
            // and BlockedBy false, SendFolders true.
            UserProfile user = new UserProfile
            {
                Address = result.Address,
                BirthdayDate = result.BirthdayDate,
                City = result.City,
                Comments = result.Comments,
                Country = result.Country,
                Description = result.Description,
                Email = result.Email,
                Name = result.Name,
                PhoneNumber1 = result.PhoneNumber1,
                PhoneNumber2 = result.PhoneNumber2,
                PhoneNumber3 = result.PhoneNumber3,
                PhotoUser = result.PhotoUser,
                PostalCode = result.PostalCode,
                Names = result.Names,
                Surnames = result.Surnames,
                Identifier = result.Identifier,
            };
            // Runs after the initializer and sets Key as given. A null KeyUserProfile throws in
            // GetKeyUser.
            user.SetFromFullKey(result.KeyUserProfile);
            return user;
        }

        private ICommand _viewCommand = null;
        [Ignore]
        [JsonIgnore]
        public ICommand ViewCommand
        {
            // The command is made on first use. It goes to the profile page with this object when
            // on the contact-add page, and otherwise with the given profile's key.
            get
            {
                // Made once and reused by every read; the setter can replace it with another
                // command.
                if (_viewCommand == null)
                {
                    // The lambda receives the command parameter from the binding, which need not
                    // be this object.
                    _viewCommand = new Command<UserProfile>(
                                            async (UserProfile user) =>
                                            {
                                                await ViewUserProfile(user);

                                            }
                                        );
                }
                return _viewCommand;
            }
            set
            {
                _viewCommand = value;
            }
        }

        /// <summary>
        /// Navigation failures are caught here so the command never throws back into the UI.
        /// </summary>
        private async System.Threading.Tasks.Task ViewUserProfile(UserProfile user)
        {
            try
            {
                // Decided by the name of the current page each time the command runs.
                if (AppShellRoutes.GetPageNow() == "ContactAddPage")
                {
                    // The key and this object are put on AppShellViewModel before navigating, so
                    // they are already set when ProfilePage is reached.
                    AppShellViewModel.SetKeyObject(ProfileTypeView.NewContact.ToString());
                    AppShellViewModel.SetParameterObject(this);
                    await Shell.Current.GoToAsync("ProfilePage");
                }
                else
                {
                    // Uses the parameter's key rather than this object's; a null parameter fails
                    // here and ends in the catch below.
                    AppShellViewModel.SetKeyObject(user.Key);
                    await Shell.Current.GoToAsync("ProfilePage");
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Unlike ViewCommand it has no default: it stays null until the owner assigns one.
        /// </summary>
        private ICommand _deleteCommand = null;
        [Ignore]
        [JsonIgnore]
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand;
            }
            set
            {
                _deleteCommand = value;
            }
        }
        /// <summary>
        /// Not stored or serialised, but CopyData copies it along with the data fields.
        /// </summary>
        private bool _isVisibleCancel = false;
        [Ignore]
        [JsonIgnore]
        public bool IsVisibleCancel {
            get
            {
                return _isVisibleCancel;
            }
            set
            {
                SetProperty(ref _isVisibleCancel, value);
            }
        }
    }
}
