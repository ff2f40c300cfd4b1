/*
 * View model for the about screen. It exposes a version and a company text that are read once when
 * the object is built. It offers a help command, and offers an admin command only when the current
 * user's key matches one fixed key; each command navigates through the Shell.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace ZaltaZo
{
    /// <summary>
    /// AboutViewModel()
    /// </summary>
    public class AboutViewModel : BaseViewModel
    {
        /// <summary>
        /// Read once at construction, so a version change while this view model is alive is not
        /// reflected.
        /// </summary>
        private string _version = DataService.GetVersion();
        private string _company = "2024 Brightfield Studio";
        /// <summary>
        /// Get Version ej. 2.0.0.0
        /// </summary>
        public string Version { get { return _version; } }
        /// <summary>
        /// Get Company
        /// </summary>
        public string Company { get { return _company; } }
        /// <summary>
        /// Propiedad que indica si el usuario actual es Administrador
        /// </summary>
        public bool IsAdmin { get { return _dataService.CurrentUser.KeyUser == "u5"; } }
        protected Command _adminCommand; public System.Windows.Input.ICommand AdminCommand { get { return _adminCommand; } }
        protected Command _helpCommand; public System.Windows.Input.ICommand HelpCommand { get { return _helpCommand; } }
        /// <summary>
        /// Constructor de Admin...
        /// </summary>
        public AboutViewModel()
        {
            // IsAdmin is checked only here, so for any other user the admin command is never
            // created and AdminCommand stays null for the whole life of this view model.
            if (IsAdmin)
            {
                _adminCommand = new Command(async () =>
                {
                    await OpenAdmin();
                });
            }
            _helpCommand = new Command(async () =>
            {
                await Help();
            });
        }
        private async Task OpenAdmin()
        {
            await Shell.Current.GoToAsync($"AdminPage");
        }
        /// <summary>
        /// Both navigation helpers pass a route name to Shell, which only resolves if that route is
        /// registered.
        /// </summary>
        private async Task Help()
        {
            await Shell.Current.GoToAsync($"UserHelpPage");
        }
    }
}
