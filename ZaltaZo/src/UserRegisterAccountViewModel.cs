/*
 * Drives the first registration step for a user who is not yet validated: email, password, birth
 * date, country, phone and acceptance of the terms. The constructor builds the commands and falls
 * back to AppShellViewModel's shared services when none are set. It then loads any unvalidated
 * user from the database into the fields through UpdateData. It also subscribes to the terms
 * page's accept answer and to SEND_UPDATEDATAUSERREGISTER, which a later step sends to make this
 * view model reload. NextCommand validates, builds or updates a User with the password encrypted,
 * and sends it; BeforeCommand clears every field and deletes the local record.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZaltaZo.Common;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    /// <summary>
    /// UserRegisterAccountViewModel
    /// </summary>
    public class UserRegisterAccountViewModel : BaseViewModel
    {
        /// <summary>
        /// Message name shared with the later registration step, which sends this same string
        /// literal after saving the user record.
        /// </summary>
        public const string SEND_UPDATEDATAUSERREGISTER = "SEND_UPDATEDATAUSERREGISTER";

        private readonly Command _nextCommand;
        private readonly Command _beforeCommand;
        protected Command _tappedContratCommand;
        protected Command _createPasswordCommand;

        /// <summary>
        /// The unvalidated user from the local database, or null when none exists; RegisterUser
        /// edits this instance in place when it is set, and BeforePage deletes it.
        /// </summary>
        private User _userInit;

        private string _email = string.Empty;
        private string _password = string.Empty;
        private string _repeatPassword = string.Empty;
        /// <summary>
        /// A non-empty value means the terms were accepted; IsValid only checks that it is not
        /// empty.
        /// </summary>
        private string _contrat = string.Empty;
        private string _phoneNumber1 = string.Empty;
        private string _country = string.Empty;
        private string _birthdayDate = string.Empty;

        /// <summary>
        /// Create
        /// </summary>
        public UserRegisterAccountViewModel()
        {
            try
            {
                _nextCommand = new Command(async () => await RegisterUser());
                _beforeCommand = new Command(async () => await BeforePage());
                _tappedContratCommand = new Command(async () => await ContratUser());
                _createPasswordCommand = new Command(() => CreatePassword());

                Title = AppResources.UserSignUp;

                // The fallback runs only when both services are missing; the shared instances are
                // taken after InitDB, and UpdateData below needs _dataService to be set.
                if (_dataRest == null && _dataService == null)
                {
                    AppShellViewModel.InitDB();
                    _dataRest = AppShellViewModel.ServicesRESTInstance;
                    _dataService = AppShellViewModel.DatabaseInstance;
                }

                // Fills the fields now, because the subscription below only reacts to messages
                // sent later.
                UpdateData(null, string.Empty);
                SubcribedEvents();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// UpdateData
        /// </summary>
        /// <param name="obj">obj</param>
        /// <param name="data">Data.</param>
        private void UpdateData(object obj, string data)
        {
            // The record is read from the database again on each call, so a message from a later
            // step picks up what that step saved.
            _userInit = _dataService.GetUserNotValid();
            if (_userInit != null)
            {
                Email = _userInit.Email;
                // The stored password is encrypted, so it is decrypted with the same key string
                // that RegisterUser uses to encrypt. It is then copied into RepeatPassword so the
                // equality check in IsValidPassword passes without the user typing it again.
                Password = ActiveCrypt.DecryptData(_userInit.Password.Trim(), "CRYPT_KEY_PLACEHOLDER"); ;
                RepeatPassword = Password;
                BirthdayDate = _userInit.BirthdayDate;
                Country = _userInit.Country;
                PhoneNumber1 = _userInit.PhoneNumber1;
                // A stored user that has a KeyUser counts as having accepted the terms, so that
                // requirement is already met after a reload.
                if (string.IsNullOrEmpty(_userInit.KeyUser))
                {
                    Contrat = string.Empty;
                }
                else
                {
                    Contrat = AppResources.Yes;
                }
            }
            else
            {
                Email = string.Empty;
                Password = string.Empty;
                RepeatPassword = string.Empty;
                BirthdayDate = string.Empty;
                Country = string.Empty;
                PhoneNumber1 = string.Empty;
                Contrat = string.Empty;
            }
        }

        /// <summary>
        /// Create Passsword
        /// </summary>
        private void CreatePassword()
        {
            // Both fields get the same generated value, so the repeat check in IsValidPassword
            // does not fail on them.
            Password = RandomWordGenerator.GenerateRandomWord(8);
            RepeatPassword = Password;
        }

        /// <summary>
        /// SubcribedEvents
        /// </summary>
        /// <returns></returns>
        public override void SubcribedEvents()
        {
            // AcceptContrat receives the answer that UserContratViewModel publishes after the
            // TappedContratCommand navigation.
            MessagingCenter.Subscribe<UserContratViewModel, string>(this, "SEND_USERCONTRAT_ACCEPT", AcceptContrat);
            MessagingCenter.Subscribe<object, string>(this, SEND_UPDATEDATAUSERREGISTER, UpdateData);
        }

        /// <summary>
        /// UnsubcribedEvents
        /// </summary>
        /// <returns></returns>
        public override void UnsubcribedEvents()
        {
            // MessagingCenter removes a subscription only when the type arguments match those used
            // in SubcribedEvents.
            MessagingCenter.Unsubscribe<UserContratViewModel, string>(this, "SEND_USERCONTRAT_ACCEPT");
            MessagingCenter.Unsubscribe<object, string>(this, SEND_UPDATEDATAUSERREGISTER);
        }

        /// <summary>
        /// Register user in servidor
        /// </summary>
        private async Task RegisterUser()
        {
            // The check sits outside the try block, so a tap during a running request leaves
            // IsBusy as it is.
            if (IsBusy) return;
            try
            {
                string msnError = IsValid();
                if (msnError != string.Empty)
                {
                    DialogService.MessageSimple(Title, msnError);
                    return;
                }

                IsBusy = true;

                User userNew;
                // Without a stored user a new record is built with empty strings for the
                // identifying and server-assigned fields; only the form values are filled in.
                if (_userInit == null)
                {
                    userNew = new User
                    {
                        KeyUser = string.Empty,
                        CodeInstall = string.Empty,
                        Identifier = string.Empty,
                        Password = ActiveCrypt.EncryptData(Password.Trim(), "CRYPT_KEY_PLACEHOLDER"),
                        Platform = string.Empty,
                        Token = string.Empty,
                        Tags = string.Empty,
                        PhotoUser = string.Empty,
                        Email = Email.Trim(),
                        Country = Country,
                        PhoneNumber1 = PhoneNumber1,
                        BirthdayDate = BirthdayDate
                    };

                }
                else
                {
                    // Here userNew is the same object as _userInit, so the form values overwrite
                    // the cached record before it is sent.
                    userNew = _userInit;
                    userNew.Identifier = _userInit.Identifier;
                    userNew.Email = Email.Trim();
                    userNew.Country = Country;
                    userNew.PhoneNumber1 = PhoneNumber1;
                    userNew.BirthdayDate = BirthdayDate;
                    // The password is trimmed before encryption just as in the new-user branch, so
                    // both paths encrypt the same text.
                    userNew.Password = ActiveCrypt.EncryptData(Password.Trim(), "CRYPT_KEY_PLACEHOLDER");
                }

                // The boolean result is not used here; failures that are not exceptions are shown
                // inside RegisterUserSave.
                await RegisterUserSave(userNew);
            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "109"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// RegisterUserSave
        /// </summary>
        /// <param name="userNew">User new</param>
        /// <returns></returns>
        private async Task<bool> RegisterUserSave(User userNew)
        {
            (string msgError, int result) = await _dataRest.RegisterUserAsync(userNew);
            // The integer in the returned tuple is not read; only the message decides the outcome.
            if (string.IsNullOrEmpty(msgError))//Sucessful
            {
                await Shell.Current.GoToAsync($"//LoginProfiles2");
                return true;
            }
            else
            {
                // A message of exactly "12" is not shown to the user. It leads on to
                // //LoginAccounts3 instead, and the method returns true just as on success.
                if (msgError == "12")
                {
                    await Shell.Current.GoToAsync($"//LoginAccounts3");
                    return true;
                }
                else
                {
                    DialogService.MessageSimple(Title, msgError);
                    return false;
                }
            }
        }

        /// <summary>
        /// IsValidIdentifier
        /// </summary>
        /// <param name="identifier">Identifier</param>
        /// <returns></returns>
        public static string IsValidIdentifier(string identifier)
        {
            // An empty identifier is reported as required. Otherwise it needs at least six
            // characters and must pass HasOnlyLettersAndNumbersAndDot with true, so a
            // five-character input such as "ab.12" gets UserNameHelp.
            if (string.IsNullOrEmpty(identifier)) return string.Format(AppResources.FieldRequired, AppResources.UserName);
            if (identifier.Length < 6 || !FuncUtil.HasOnlyLettersAndNumbersAndDot(identifier, true))
            {
                return AppResources.UserNameHelp;
            }
            return string.Empty;
        }

        /// <summary>
        /// IsValidEmail
        /// </summary>
        /// <param name="email">Email</param>
        /// <returns></returns>
        public static string IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) return string.Format(AppResources.FieldRequired, AppResources.UserEmail);
            if (!string.IsNullOrEmpty(email) && !EmailValidationBehavior.IsValidEmail(email))
            {
                return string.Format(AppResources.FieldNotValid, AppResources.UserEmail);
            }
            return string.Empty;
        }

        /// <summary>
        /// IsValidCountry
        /// </summary>
        /// <param name="country">Country</param>
        /// <returns></returns>
        public static string IsValidCountry(string country)
        {
            // Country is optional: an empty value passes, and only a non-empty value must satisfy
            // FuncUtil.ValidateCountry.
            if (string.IsNullOrEmpty(country))
            {
                return string.Empty;
            }
            if (!FuncUtil.ValidateCountry(country))
            {
                return AppResources.ProfileCountryNotValid;
            }
            return string.Empty;
        }

        /// <summary>
        /// Password
        /// </summary>
        /// <param name="password">Password</param>
        /// <param name="passwordRepeat">Password repeat</param>
        /// <param name="namePassword">Name password</param>
        /// <param name="namePasswordRepeat">Name password rpeat</param>
        /// <returns></returns>
        public static string IsValidPassword(string password, string passwordRepeat, string namePassword, string namePasswordRepeat)
        {
            if (string.IsNullOrEmpty(password)) return string.Format(AppResources.FieldRequired, namePassword);
            // The rules are checked in order and the first failure wins: at least eight
            // characters, the character-set check, at least one number and at least one letter.
            // For example, a seven-character password gets UserPasswordHelp before the repeat
            // field is looked at.
            if (password.Length < 8 || !FuncUtil.HasOnlyLettersAndNumbersAndDot(password, false) || !FuncUtil.HasAnyNumber(password) || !FuncUtil.HasAnyLetter(password))
            {
                return AppResources.UserPasswordHelp;
            }
            if (string.IsNullOrEmpty(passwordRepeat)) return string.Format(AppResources.FieldRequired, namePasswordRepeat);
            // C# compares strings here by ordinal equality, so a difference in case counts as a
            // mismatch.
            if (password != passwordRepeat)
            {
                return string.Format(AppResources.FieldNotEqual, namePassword, namePasswordRepeat);
            }
            return string.Empty;
        }

        /// <summary>
        /// IsValid
        /// </summary>
        /// <returns></returns>
        private string IsValid()
        {

            // Fields are checked from top to bottom and only the first message is returned, so the
            // user sees one error at a time.
            string msn = IsValidEmail(Email);
            if (!string.IsNullOrEmpty(msn)) return msn;
                       
            msn = IsValidPassword(Password, RepeatPassword, AppResources.UserPassword, AppResources.UserPasswordRepeat);
            if (!string.IsNullOrEmpty(msn)) return msn;

            if (string.IsNullOrEmpty(BirthdayDate)) return string.Format(AppResources.FieldRequired, AppResources.ProfileBirthDay);

            var res = DateText.TextFieldToDate(BirthdayDate);
            // Rejects anyone younger than ten. A birth date nine years before today plus ten years
            // falls one year after today, so UserAge is returned; a date exactly ten years back
            // gives today, which is not greater, so it passes.
            if (res.AddYears(10) > DateTime.Today) return AppResources.UserAge;

            msn = IsValidCountry(Country);
            if (!string.IsNullOrEmpty(msn)) return msn;

            // Checked last, so acceptance of the terms is asked for only after every other field
            // is valid.
            if (string.IsNullOrEmpty(Contrat)) return string.Format(AppResources.FieldRequired, AppResources.UserContratTermsAndConditions);
           
            return string.Empty;
        }

        /// <summary>
        /// Command BeforeCommand
        /// </summary>
        private async Task BeforePage()
        {
            try
            {
                Email = string.Empty;
                Password = string.Empty;
                RepeatPassword = string.Empty;
                BirthdayDate = string.Empty;
                Country = string.Empty;
                PhoneNumber1 = string.Empty;
                Contrat = string.Empty;
                // Deletes the unvalidated local record so that returning to this page starts
                // empty; with no stored user only the fields are cleared.
                if (_userInit != null) _dataService.Delete(_userInit);
                await Shell.Current.GoToAsync($"//LoginInit");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// ContratUser
        /// </summary>
        private async Task ContratUser()
        {
            try
            {
                // A relative route, pushed onto the current navigation stack; the answer comes
                // back through the SEND_USERCONTRAT_ACCEPT message.
                await Shell.Current.GoToAsync("UserContratPage");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// AcceptContrat
        /// </summary>
        /// <param name="answer">True: Accept</param>
        private void AcceptContrat(UserContratViewModel obj, string answer)
        {
            // The answer string is stored as it is, so an empty answer leaves the terms unaccepted
            // as far as IsValid is concerned.
            Contrat = answer;
        }

        /// <summary>
        /// Contrat
        /// </summary>
        public string Contrat
        {
            get { return _contrat; }
            set { SetPropertyInterface(ref _contrat, value); }

        }

        /// <summary>
        /// Email
        /// </summary>
        public string Email
        {
            get { return _email; }
            set { SetPropertyInterface(ref _email, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { SetPropertyInterface(ref _password, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        /// <summary>
        /// Repeat password
        /// </summary>
        public string RepeatPassword
        {
            get { return _repeatPassword; }
            set { SetPropertyInterface(ref _repeatPassword, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        /// <summary>
        /// Phone Number 1
        /// </summary>
        public string PhoneNumber1
        {
            get { return _phoneNumber1; }
            set { SetPropertyInterface(ref _phoneNumber1, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        /// <summary>
        /// Country
        /// </summary>
        public string Country
        {
            get { return _country; }
            set { SetPropertyInterface(ref _country, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        /// <summary>
        /// Birthday date
        /// </summary>
        public string BirthdayDate
        {
            get { return _birthdayDate; }
            // Unlike the other fields this value is not trimmed; IsValid parses it with
            // DateText.TextFieldToDate.
            set { SetPropertyInterface(ref _birthdayDate, value); }
        }

        /// <summary>
        /// Command NextCommand
        /// </summary>
        public ICommand NextCommand
        {
            get { return _nextCommand; }
        }

        /// <summary>
        /// Command BeforeCommand
        /// </summary>
        public ICommand BeforeCommand
        {
            get { return _beforeCommand; }
        }

        /// <summary>
        /// Command Contrat
        /// </summary>
        public ICommand TappedContratCommand
        {
            get { return _tappedContratCommand; }
        }

        /// <summary>
        /// Command CreatePasswordCommand
        /// </summary>
        public ICommand CreatePasswordCommand
        {
            get { return _createPasswordCommand; }
        }
    }
}
