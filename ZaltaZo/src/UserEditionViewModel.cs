/*
 * Drives the account edit screen, whose mode comes from a text parameter read once in the
 * constructor: "1" edits the identifier, "2" the email, country and phone, "3" the password, and
 * "4" deletes the account. The constructor copies the current user's values from the data service
 * into the bound properties, and wires SaveCommand to Delete for mode "4" or to Save otherwise.
 * Save validates the fields for its mode, fills a UserChange with an operation code and sends it
 * through the REST service. Only after the server accepts does it write the change to the local
 * user record and navigate back, announcing identifier, email, country and phone changes with
 * SEND_UserChanged and the user's key.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class UserEditionViewModel : BaseViewModel
    {
        #region Fields/Properties/Actions
        /// <summary>
        /// Message name sent after a successful identifier, email, country or phone change;
        /// UserViewModel subscribes to it, and the payload is the current user's KeyUser.
        /// </summary>
        public const string SEND_UserChanged = "SEND_UserChanged";

        protected Command _saveCommand;

        protected Command _cancelCommand;

        /// <summary>
        /// Created only in the constructor's mode "3" branch, so ResetPasswordCommand is null in
        /// every other mode.
        /// </summary>
        private readonly Command _resetPasswordCommand;

        public ICommand SaveCommand => _saveCommand;

        public ICommand CancelCommand => _cancelCommand;

        public ICommand ResetPasswordCommand => _resetPasswordCommand;

        #endregion //Fields/Properties/Actions.

        #region Properties

        /// <summary>
        /// Every text property below turns null into an empty string and trims surrounding spaces,
        /// so Save's comparisons with stored values ignore leading and trailing blanks.
        /// </summary>
        private string _email = string.Empty;
        public string Email
        {
            get { return _email; }
            set { SetPropertyInterface(ref _email, value == null ? string.Empty : value.Trim()); }
        }


        private string _identifier = string.Empty;
        /// <summary>
        /// Si Id = 1 identifier
        /// </summary>
        public string Identifier
        {
            get { return _identifier; }
            // Identifier alone is also lowercased, e.g. "  Ana.B " becomes "ana.b", and Save
            // compares that lowercased text with the stored identifier.
            set { SetPropertyInterface(ref _identifier, value == null ? string.Empty : value.Trim().ToLower()); }
        }


        private string _passwordBefore = string.Empty;
        /// <summary>
        /// Si id = 3, password current
        /// Si Id = 4, Current password
        /// </summary>
        public string PasswordBefore
        {
            get { return _passwordBefore; }
            set { SetPropertyInterface(ref _passwordBefore, value == null ? string.Empty : value.Trim()); }
        }


        private string _password = string.Empty;
        /// <summary>
        /// Si Id = 3 new password
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { SetPropertyInterface(ref _password, value == null ? string.Empty : value.Trim()); }
        }


        private string _repeatPassword = string.Empty;
        /// <summary>
        /// Si Id = 3 new password repeat
        /// </summary>
        public string RepeatPassword
        {
            get { return _repeatPassword; }
            set { SetPropertyInterface(ref _repeatPassword, value == null ? string.Empty : value.Trim()); }
        }


        private string _phoneNumber1 = string.Empty;
        /// <summary>
        /// Si Id = 2 phonumber
        /// </summary>
        public string PhoneNumber1
        {
            get { return _phoneNumber1; }
            set { SetPropertyInterface(ref _phoneNumber1, value == null ? string.Empty : value.Trim()); }
        }



        private string _country = string.Empty;
        /// <summary>
        /// Si Id = 2 country
        /// </summary>
        public string Country
        {
            get { return _country; }
            set { SetPropertyInterface(ref _country, value == null ? string.Empty : value.Trim()); }
        }


        private string _id = string.Empty;
        /// <summary>
        /// id edition
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { SetPropertyInterface(ref _id, value == null ? string.Empty : value.Trim()); }
        }


        #endregion //Properties

        #region Constructor
        public UserEditionViewModel()
        {
            // Reads the mode that UserViewModel.ChangePage stored just before navigating here; it
            // is read before the commands are built because the choice of save action depends on
            // it.
            Id = AppShellViewModel.GetParameterTxt();            

            // Save has no case for mode "4", so in that mode the same Save button runs Delete
            // instead.
            if (Id == "4")
                _saveCommand = new Command(async () => await Delete());
            else
                _saveCommand = new Command(async () => await Save());

            _cancelCommand = new Command(async () => await Cancel());

            // A mode outside "1" to "4" leaves the title and fields unset, and Save then only
            // navigates back because no case sets ok.
            switch (Id)
            {
                case "1":
                    Title = AppResources.UserChangeUserID;                        
                    Identifier = _dataService.CurrentUser.Identifier;
                    break;
                case "2":
                    Title = AppResources.UserChangeEmail;    
                    Email = _dataService.CurrentUser.Email;
                    Country = _dataService.CurrentUser.Country;
                    PhoneNumber1 = _dataService.CurrentUser.PhoneNumber1;
                    break;
                case "3":
                    Title = AppResources.UserChangePassword;
                    Password = string.Empty;
                    RepeatPassword = string.Empty;
                    PasswordBefore = string.Empty;
                    _resetPasswordCommand = new Command(async () => await ResetPassword());
                    break;
                case "4":
                    Title = AppResources.UserDelete;
                    PasswordBefore = string.Empty;
                    break;
            }
        }
        #endregion
        #region Event methods
        private async Task Save()
        {
            // Ignores repeated taps while a server call from this view model is running.
            if (IsBusy) return;
            try
            {
                // Stays false unless a mode branch builds a complete request; when it is still
                // false at the end, Save only navigates back.
                bool ok = false;

                UserChange user = new UserChange();
                // Every request carries the logged-in user's common data; only the fields of the
                // chosen operation are filled after this.
                user.Logged = _dataService.CurrentUserCommon;

                switch (Id)
                {
                    case "1":
                        {
                            // An unchanged identifier leaves the screen without contacting the
                            // server.
                            if (Identifier == _dataService.CurrentUser.Identifier)
                            {
                                await Shell.Current.GoToAsync("..");
                                return;
                            }

                            // The validators return an empty string for valid input and a message
                            // to show otherwise; every IsValid call in this class follows that
                            // convention.
                            string s = UserRegisterAccountViewModel.IsValidIdentifier(Identifier);
                            if (!string.IsNullOrEmpty(s))
                            {
                                DialogService.MessageSimple(Title, s);
                                return;
                            }

                            // Operation 1 sends both the updated public profile and the old and
                            // new identifiers.
                            user.Operation = 1;
                            UserProfile publicProfile = _dataService.CurrentUserProfile;
                            publicProfile.Identifier = Identifier;     
                            user.ProfilePublicChanged = publicProfile.CopyDataCommon();

                            user.IdentifierOld = _dataService.CurrentUser.Identifier;
                            user.IdentifierNew = Identifier;
                            ok = true;
                            break;
                        }
                    case "2":
                        {
                            // Nothing is sent when all three fields match the stored user;
                            // otherwise operation 2 is chosen if the email changed, or 3 if only
                            // the country or phone did.
                            if (Email != _dataService.CurrentUser.Email ||
                                Country != _dataService.CurrentUser.Country ||
                                PhoneNumber1 != _dataService.CurrentUser.PhoneNumber1)
                            {
                                if (Email != _dataService.CurrentUser.Email)
                                {
                                    string s = UserRegisterAccountViewModel.IsValidEmail(Email);
                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        DialogService.MessageSimple(Title, s);
                                        return;
                                    }
                                    try
                                    {
                                        IsBusy = true;

                                        // ValidEmail returns a success flag plus, on success, the
                                        // code the user must type; on failure Item2 is the message
                                        // shown instead.
                                        var (Item1, Item2) = await _dataRest.ValidEmail(Email);
                                        if (!Item1)
                                        {
                                            IsBusy = false;
                                            DialogService.MessageSimple(Title, Item2);
                                            return;
                                        }
                                        IsBusy = false;
                                        string codeServer = Item2;

                                        // Asks for the code sent to the new address, limited to 4
                                        // numeric characters; any mismatch with the server's code
                                        // stops the save.
                                        string code = await DialogService.MessagePromptAsync(Title,
                                                                AppResources.UserCodeHelp,
                                                                AppResources.UserCode,
                                                                4,
                                                                Keyboard.Numeric,
                                                                string.Empty);

                                        if (code != codeServer)
                                        {
                                            DialogService.MessageSimple(Title, AppResources.ServerCodeNotValid);
                                            return;
                                        }
                                    }
                                    finally
                                    {
                                        IsBusy = false;
                                    }

                                    // The country is validated only after the new email has been
                                    // verified by code.
                                    s = UserRegisterAccountViewModel.IsValidCountry(Country);
                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        DialogService.MessageSimple(Title, s);
                                        return;
                                    }

                                    // Operation 2 carries the old and new emails, along with the
                                    // country and phone set below.
                                    user.EmailOld = _dataService.CurrentUser.Email;
                                    user.EmailNew = Email;
                                    user.Operation = 2;
                                }
                                else
                                {
                                    string s = UserRegisterAccountViewModel.IsValidCountry(Country);
                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        DialogService.MessageSimple(Title, s);
                                        return;
                                    }
                                    user.Operation = 3;
                                }
                                // Shared by operations 2 and 3; the phone number is sent as typed,
                                // with no validator.
                                user.Country = Country;
                                user.PhoneNumber1 = PhoneNumber1;
                                ok = true;
                            }
                            else
                            {
                                await Shell.Current.GoToAsync("..");
                                return;
                            }
                            break;
                        }
                    case "3":
                        {
                            // A password change requires the current password, which is compared
                            // with the stored value decrypted using the same key that later
                            // encrypts the new one.
                            if (string.IsNullOrEmpty(PasswordBefore))
                            {
                                DialogService.MessageSimple(Title,
                                            string.Format(AppResources.FieldRequired, AppResources.UserPasswordCurrent));
                                return;
                            }

                            if (PasswordBefore != ActiveCrypt.DecryptData(_dataService.CurrentUser.Password, "CRYPT_KEY_PLACEHOLDER"))
                            {
                                DialogService.MessageSimple(Title, AppResources.UserPasswordCurrentError);
                                return;
                            }

                            // Checks the new password against its repetition, using the two
                            // resource labels in any message.
                            string s = UserRegisterAccountViewModel.IsValidPassword(Password, RepeatPassword,
                                                                    AppResources.UserPasswordNew,
                                                                    AppResources.UserPasswordNewRepeat);
                            if (!string.IsNullOrEmpty(s))
                            {
                                DialogService.MessageSimple(Title, s);
                                return;
                            }

                            // A new password equal to the current one counts as no change and only
                            // navigates back.
                            if (PasswordBefore == Password)
                            {
                                await Shell.Current.GoToAsync("..");
                                return;
                            }
                            user.Operation = 4;
                            // Both values are sent encrypted: the old one exactly as stored, the
                            // new one encrypted here.
                            user.PasswordOld = _dataService.CurrentUser.Password;
                            user.PasswordNew = ActiveCrypt.EncryptData(Password, "CRYPT_KEY_PLACEHOLDER");
                            ok = true;
                            break;
                        }
                }

                if (ok)
                {
                    // The busy flag is set only for this final request, so the validation dialogs
                    // above run with IsBusy false.
                    IsBusy = true;

                    // Item1 reports success; on failure Item2 is shown and nothing local changes.
                    var (Item1, Item2) = await _dataRest.UserChangedData(user);
                    if (!Item1)
                    {
                        IsBusy = false;
                        DialogService.MessageSimple(Title, Item2);
                        return;
                    }

                    // Each branch mirrors its operation's fields into CurrentUser and saves it,
                    // which happens only after the server has accepted the change.
                    if (user.Operation == 1)
                    {
                        _dataService.CurrentUser.Identifier = user.IdentifierNew;
                        _dataService.UpdateUser(_dataService.CurrentUser);

                        // The identifier is also kept in the user's profile, which is updated
                        // through its own service.
                        _dataService.CurrentUserProfile.Identifier = user.IdentifierNew;
                        _dataService.DataServiceUserProfile.UpdateIdentifier(_dataService.CurrentUserProfile);

                        await Shell.Current.GoToAsync("..");
                        // Sent after navigating back; UserViewModel reloads its displayed fields
                        // when the key matches the current user.
                        MessagingCenter.Send(this, SEND_UserChanged, _dataService.CurrentUser.KeyUser);
                    }
                    else if(user.Operation == 2)
                    {
                        _dataService.CurrentUser.Email = user.EmailNew;
                        _dataService.CurrentUser.Country = user.Country;
                        _dataService.CurrentUser.PhoneNumber1 = user.PhoneNumber1;
                        _dataService.UpdateUser(_dataService.CurrentUser);

                        await Shell.Current.GoToAsync("..");
                        MessagingCenter.Send(this, SEND_UserChanged, _dataService.CurrentUser.KeyUser);
                    }     
                    else if(user.Operation == 3)
                    {
                        _dataService.CurrentUser.Country = user.Country;
                        _dataService.CurrentUser.PhoneNumber1 = user.PhoneNumber1;
                        _dataService.UpdateUser(_dataService.CurrentUser);

                        await Shell.Current.GoToAsync("..");
                        MessagingCenter.Send(this, SEND_UserChanged, _dataService.CurrentUser.KeyUser);
                    }
                    else if(user.Operation == 4)
                    {
                        // No SEND_UserChanged is sent for a password change; UserViewModel's
                        // refresh copies only the identifier, email, country and phone.
                        _dataService.CurrentUser.Password = user.PasswordNew;
                        _dataService.CurrentUser.ChangePassword = false;
                        _dataService.UpdateUser(_dataService.CurrentUser);

                        await Shell.Current.GoToAsync("..");
                    }
                }
                else
                    await Shell.Current.GoToAsync("..");
            }
            catch (Exception)
            { }
            finally
            {
                // Clears the busy flag on every exit, including early returns and swallowed
                // exceptions.
                IsBusy = false;
            }
        }

        private async Task Cancel()
        {
            // Leaves without saving; edits to the bound properties are not written anywhere.
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Account deletion, operation 5: verify the current password, refuse one fixed test
        /// identifier, confirm with the user, ask the server, then drop the local connections and
        /// database file and show a message on the error page.
        /// </summary>
        private async Task Delete()
        {
            if (IsBusy) return;
            try
            {
                UserChange user = new UserChange();
                user.Logged = _dataService.CurrentUserCommon;

                if (string.IsNullOrEmpty(PasswordBefore))
                {
                    DialogService.MessageSimple(Title,
                                string.Format(AppResources.FieldRequired, AppResources.UserPasswordCurrent));
                    return;
                }

                if (PasswordBefore != ActiveCrypt.DecryptData(_dataService.CurrentUser.Password, "CRYPT_KEY_PLACEHOLDER"))
                {
                    DialogService.MessageSimple(Title, AppResources.UserPasswordCurrentError);
                    return;
                }


                // One fixed identifier is blocked from deletion and gets its own message.
                if (_dataService.CurrentUser.Identifier == "pelican.tools")
                {
                    DialogService.MessageSimple(Title, AppResources.UserTestErrorDelete);
                    return;
                }

                // Answering No returns without any server call.
                if (!await DialogService.MessageQuestionYesNo(Title, AppResources.UserDeleteQuestion))
                    return;

                // Operation 5 sends only the logged user's data; no other field is filled.
                user.Operation = 5;

                IsBusy = true;

                var (Item1, Item2) = await _dataRest.UserChangedData(user);
                if (!Item1)
                {
                    IsBusy = false;
                    DialogService.MessageSimple(Title, Item2);
                    return;
                }

                // Failures during local cleanup are ignored, so the user still reaches the final
                // page once the server has deleted the account.
                try
                {                   
                    // Both connections are closed first, and the database file at GetDBPath is
                    // removed only if it exists.
                    await AppShellViewModel.GlobalServiceInstance.Disconnect();
                    AppShellViewModel.DatabaseInstance.DisconnectDB();
                    string path = DataService.GetDBPath();
                    if (File.Exists(path))
                        File.Delete(path);
                }
                catch (Exception)
                { }

                // The message reaches the error page as the text parameter; the absolute route
                // "//ErrorPage" replaces the Shell navigation stack rather than pushing onto it.
                AppShellViewModel.SetParameterTxt(AppResources.UserDeleteMsg);
                await Shell.Current.GoToAsync("//ErrorPage");                
            }
            catch (Exception)
            { }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sends an email through the REST service containing the decrypted stored password; an
        /// empty result means success, and any other text is shown as the error.
        /// </summary>
        private async Task ResetPassword()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                string txt = AppResources.UserPassword + ": " +
                            ActiveCrypt.DecryptData(_dataService.CurrentUser.Password, "CRYPT_KEY_PLACEHOLDER");

                string r = await _dataRest.SendEmailToMe(txt);

                IsBusy = false;

                if (string.IsNullOrEmpty(r))
                    DialogService.MessageSimple(Title, AppResources.UserLoginPasswordSent);
                else
                    DialogService.MessageSimple(Title, r);

            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
