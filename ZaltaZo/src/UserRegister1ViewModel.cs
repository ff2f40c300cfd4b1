/*
 * Backs the first registration screen. Its commands navigate to the account sign-up or login
 * routes, or restore a backup. RestoreDB fetches the shell's database and REST services when both
 * are missing, restores the backup through SyncViewModel, and reinitialises the shell's view model
 * for a current user with a valid code.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// User register view model.
    /// </summary>
    public class UserRegister1ViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets the register command.
        /// </summary>
        /// <value>The register command.</value>
        public ICommand RegisterCommand
        {
            get { return _registerCommand; }
        }
        /// <summary>
        /// Gets the login command.
        /// </summary>
        /// <value>The login command.</value>
        public ICommand LoginCommand
        {
            get { return _loginCommand; }
        }
        /// <summary>
        /// Gets the welcome command.
        /// </summary>
        /// <value>The welcome command.</value>
        public ICommand WelcomeCommand
        {
            get { return _welcomeCommand; }
        }
        /// <summary>
        /// Gets the restore command.
        /// </summary>
        /// <value>The restore command.</value>
        public ICommand RestoreCommand
        {
            get { return _restoreCommand; }
        }
        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get { return _version; }
        }        

        /// <summary>
        /// Read once, when the instance is created.
        /// </summary>
        private string _version = DataService.GetVersion();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ZaltaZo.UserRegister1ViewModel"/> class.
        /// </summary>
        public UserRegister1ViewModel()
        {
            _registerCommand = new Command(async () => await  RegisterUser());
            _loginCommand = new Command(async () => await LoginUser());
            _welcomeCommand = new Command(async () => await WelcomeSecret());
            _restoreCommand = new Command(async () => await RestoreDB());
        }

        private async Task RegisterUser()
        {
            // Navigation exceptions are swallowed, so a failed tap leaves the user on this page.
            try
            {
                AppShellViewModel.SetParameterObject(null);
                await Shell.Current.GoToAsync("//LoginAccounts1");
            }
            catch (Exception )
            {

            }
        }

        private async Task LoginUser()
        {
            try
            {
                await Shell.Current.GoToAsync("//Login");
            }
            catch (Exception )
            {

            }
        }

        private async Task WelcomeSecret()
        {
        }

        /// <summary>
        /// Restores the db.
        /// </summary>
        /// <returns>The db.</returns>
        public async Task RestoreDB()
        {            
            // IsBusy ignores a second restore while one runs; the finally block clears it on every
            // path.
            if (IsBusy) return;
            try
            {
                IsBusy = true;                
                // Services are taken from the shell only when both fields are null; if just one is
                // null, neither is replaced.
                if (_dataRest == null && _dataService == null)
                {
                    AppShellViewModel.InitDB();
                    _dataRest = AppShellViewModel.ServicesRESTInstance;
                    _dataService = AppShellViewModel.DatabaseInstance;
                }
                // The boolean result decides between continuing into the app and showing the
                // restore-failed message.
                var result = await SyncViewModel.RestoreBackup();
                IsBusy = false;
                if (result)
                {
                    // Only a current user with a valid code triggers InitializeAsync on the
                    // shell's binding context. Otherwise a successful restore leaves the screen as
                    // it is.
                    if (_dataService.CurrentUser != null && _dataService.CurrentUser.IsValidCode)
                    {
                        var ctx = Shell.Current.BindingContext as AppShellViewModel;
                        if (ctx != null) await ctx.InitializeAsync();
                    }                                        
                }
                else
                {
                    IsBusy = false;
                    DialogService.MessageSimple(Title, AppResources.UserRestoreNoOK); 
                }
            }
            catch (Exception )
            {
                IsBusy = false;
                // Exceptions show the ErrorMessage resource as is, without formatting.
                DialogService.MessageSimple(Title, AppResources.ErrorMessage);
            }
            finally
            {
                IsBusy = false;
            }                  
        }

        private readonly Command _registerCommand;
        private readonly Command _loginCommand;
        private readonly Command _welcomeCommand;
        private readonly Command _restoreCommand;
    }
}
