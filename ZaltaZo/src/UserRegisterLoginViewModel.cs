/*
 * Signs a user in with an identifier and password, and requests a password reset or a username
 * reminder from the server. The constructor fills the fields from a user stored locally,
 * decrypting its password with CryptKey. LoginUser encrypts the password with the same key before
 * sending it. After a successful login, the stored user's code is checked through
 * UserRegisterCodeViewModel.ValidCode before the main page opens. Each request first creates the
 * services when both are missing, then validates its input, and holds IsBusy while the server call
 * runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZaltaZo.Common;

namespace ZaltaZo
{
    public class UserRegisterLoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Used both to decrypt the stored password in the constructor and to encrypt it for
        /// LoginUserAsync, so the two uses must share the same value.
        /// </summary>
        private const string CryptKey = "CRYPT_KEY_PLACEHOLDER";

        private string _identifier = string.Empty;
        private string _password = string.Empty;
        /// <summary>
        /// Loaded from the stored user, sent with every login attempt, and set by ResetPassword
        /// after a reset request succeeds.
        /// </summary>
        private bool _changePassword;
        private readonly Command _nextCommand;
        private readonly Command _resetPasswordCommand;
        private readonly Command _beforeCommand;

        public string Identifier 
        { 
            get => _identifier; 
            // Both fields are trimmed and null becomes empty, so spaces at the ends of a typed
            // password never reach the server.
            set => SetPropertyInterface(ref _identifier , value == null ? string.Empty : value.Trim()); 
        }

        public string Password 
        { 
            get => _password; 
            set => SetPropertyInterface(ref _password , value == null ? string.Empty : value.Trim()); 
        }

        public ICommand NextCommand
        {
            get { return _nextCommand; }
        }

        public ICommand ResetPasswordCommand
        {
            get { return _resetPasswordCommand; }
        }

        public ICommand BeforeCommand
        {
            get { return _beforeCommand; }
        }

        public UserRegisterLoginViewModel() : base()
        {
            // The commands and Title are set before any data access, so they exist even when
            // reading or decrypting the stored user throws and the exception is swallowed.
            try
            {
                _nextCommand = new Command(async () => await LoginUser());
                _resetPasswordCommand = new Command(async () => await ResetPassword());
                _beforeCommand = new Command(async () => await BeforePage());
                Title = AppResources.UserLogin;
                User user = _dataService.GetUserNotValid();
                if (user != null)
                {
                    Identifier = user.Identifier;
                    Password = ActiveCrypt.DecryptData(user.Password, CryptKey);
                    _changePassword = user.ChangePassword;
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task BeforePage()
        {
            try
            {
                // The "//" prefix makes this an absolute Shell route, which replaces the current
                // navigation stack instead of pushing onto it.
                await Shell.Current.GoToAsync("//LoginInit");
            }
            catch
            (Exception)
            {
            }
        }

        /// <summary>
        /// Returns an empty string when the input is valid, or else the first failing message. The
        /// identifier is checked first, and the password only when needPassword is true: login
        /// passes true, reset passes false.
        /// </summary>
        private string IsValid(bool needPassword)
        {
            if (string.IsNullOrEmpty(Identifier))
            {
                return string.Format(AppResources.FieldRequired, AppResources.UserName);
            }
            if (needPassword && string.IsNullOrEmpty(Password))
            {
                return string.Format(AppResources.FieldRequired, AppResources.UserPassword);
            }
            return string.Empty;
        }

        private async Task LoginUser()
        {
            bool ownsBusy = false;
            try
            {
                // The services are created only when both are null; if just one is null, nothing
                // is initialised here.
                if (_dataRest == null && _dataService == null)
                {
                    AppShellViewModel.InitDB();
                    _dataRest = AppShellViewModel.ServicesRESTInstance;
                    _dataService = AppShellViewModel.DatabaseInstance;
                }
                string sMessage = IsValid(true);
                if (!string.IsNullOrEmpty(sMessage))
                {
                    DialogService.MessageSimple(Title, sMessage);
                    return;
                }

                // Blocks a second tap while a request is still running; only the call that set the
                // flag clears it in the finally block.
                if (IsBusy)
                    return;

                IsBusy = true;
                ownsBusy = true;

                // An empty message means success. The stored user is then read again from
                // _dataService, and its Code decides the next step.
                var (Msg, user) = await _dataRest.LoginUserAsync(Identifier , 
                                                                 ActiveCrypt.EncryptData(Password.Trim() , CryptKey), 
                                                                 _changePassword);
                if (string.IsNullOrEmpty(Msg))
                {
                    User userCode = _dataService.GetUserNotValid();
                    if (!string.IsNullOrEmpty(userCode.Code))
                    {
                        // ValidCode returns an empty string on success, which leads to the
                        // absolute MainPage route. Any other text is shown as the error. A stored
                        // user without a code gets the fixed "Code Empty" message.
                        string ret = await UserRegisterCodeViewModel.ValidCode(userCode.Code , 
                                                                               _dataRest , 
                                                                               _dataService, 
                                                                               userCode,
                                                                               true);
                        if (string.IsNullOrEmpty(ret))
                        {
                            await Shell.Current.GoToAsync($"//{nameof(MainPage)}");
                            return;
                        }
                        DialogService.MessageSimple(Title, ret);
                        return;
                    }
                    DialogService.MessageSimple(Title, "Code Empty");
                    return;
                }
                DialogService.MessageSimple(Title, Msg);
                return;
            }
            catch (Exception)
            {
                // Each request has its own error code: 40 for login, 41 for password reset and 42
                // for the username mail.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "40"));
                return;
            }                
            finally
            {
                if (ownsBusy)
                    IsBusy = false;
            }            
        }

        private async Task ResetPassword()
        {
            bool ownsBusy = false;
            try
            {
                if (_dataRest == null && _dataService == null)
                {
                    AppShellViewModel.InitDB();
                    _dataRest = AppShellViewModel.ServicesRESTInstance;
                    _dataService = AppShellViewModel.DatabaseInstance;
                }
                string sMessage = IsValid(false);
                if (!string.IsNullOrEmpty(sMessage))
                {
                    DialogService.MessageSimple(Title, sMessage);
                    return;
                }

                if (IsBusy)
                    return;

                IsBusy = true;
                ownsBusy = true;
                // The same server call serves both requests. Here the identifier is sent with an
                // empty email, while SendUserMailAsync sends an empty identifier with the email.
                string Msg = await _dataRest.SendUserDataAsync(Identifier, string.Empty);
                if (string.IsNullOrEmpty(Msg))
                {
                    // After a reset request succeeds, _changePassword becomes true for every
                    // identifier except "demo.account", and that value goes with the next login.
                    _changePassword = Identifier != "demo.account";
                    IsBusy = false;
                    DialogService.MessageSimple(Title, AppResources.UserLoginPasswordSent);
                    return;
                }
                IsBusy = false;
                DialogService.MessageSimple(Title, Msg);
                return;
            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "41"));
                return;
            }            
            finally
            {
                if (ownsBusy)
                    IsBusy = false;
            }            
        }

        /// <summary>
        /// An empty email gives the required-field message. Any other value is checked by
        /// EmailValidationBehavior.IsValidEmail and gives the not-valid message when it fails.
        /// </summary>
        private string IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Format(AppResources.FieldRequired, AppResources.UserEmail);
            }

            if (!string.IsNullOrEmpty(email) && !EmailValidationBehavior.IsValidEmail(email))
            {
                return string.Format(AppResources.FieldNotValid, AppResources.UserEmail);
            }

            return string.Empty;
        }

        /// <summary>
        /// The email comes from the caller rather than from a bound property. Only this method is
        /// public, so other code can start the username reminder directly.
        /// </summary>
        public async Task SendUserMailAsync(string email)
        {
            bool ownsBusy = false;
            try
            {
                if (_dataRest == null && _dataService == null)
                {
                    AppShellViewModel.InitDB();
                    _dataRest = AppShellViewModel.ServicesRESTInstance;
                    _dataService = AppShellViewModel.DatabaseInstance;
                }

                string sMessage = IsValidEmail(email);
                if (!string.IsNullOrEmpty(sMessage))
                {
                    DialogService.MessageSimple(Title, sMessage);
                    return;
                }

                if (IsBusy)
                    return;

                IsBusy = true;
                ownsBusy = true;
                string Msg = await _dataRest.SendUserDataAsync(string.Empty, email);
                if (string.IsNullOrEmpty(Msg))
                {
                    IsBusy = false;
                    DialogService.MessageSimple(Title, AppResources.UserLoginUserNameSent);
                    return;
                }
                IsBusy = false;
                DialogService.MessageSimple(Title, Msg);
                return;
            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "42"));
                return;
            }            
            finally
            {
                if (ownsBusy)
                    IsBusy = false;
            }            
        }
    }
}
