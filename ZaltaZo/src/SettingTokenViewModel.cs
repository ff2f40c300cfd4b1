/*
 * Backs a page that shows the current user's token, prefixed with "Token: ", and reacts when a new
 * token is reported. At construction it subscribes to the "SEND_NEW_TOKEN" message from DataREST
 * senders. When that message arrives, the handler drops the subscription, clears IsBusy, reads the
 * token again from the data service and navigates back one level. The exit command also
 * unsubscribes before going back, so neither way out leaves the handler registered.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class SettingTokenViewModel : BaseViewModel
    {
        #region Properties

        private string _token = string.Empty;
        public string Token
        {
            get => _token;
            set => SetProperty(ref _token, value);
        }
        #endregion

        #region Commands
        protected Command _tappedGetCommand;
        public ICommand TappedGetCommand => _tappedGetCommand;

        protected Command _tappedExitCommand;
        public ICommand TappedExitCommand => _tappedExitCommand;

        protected Command _tappedPermissionsCommand;
        public ICommand TappedPermissionsCommand => _tappedPermissionsCommand;

        #endregion

        public SettingTokenViewModel()
        {
            Token = "Token: " + _dataService.CurrentUser.Token;

            _tappedExitCommand = new Command(async () => await ExitForm());

            _tappedGetCommand = new Command(() => GetToken());

            _tappedPermissionsCommand = new Command(async () => await CheckPermissions());

            SubcribedEvents();

        }

        #region Métodos-Evento
        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<DataREST>(this, "SEND_NEW_TOKEN", NewToken);
        }

        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<DataREST>(this, "SEND_NEW_TOKEN");
        }

        #endregion

        #region Métodos-Locais
        private async void NewToken(DataREST obj)
        {
            // Unsubscribing first means a later SEND_NEW_TOKEN message is not handled again by
            // this instance after it has navigated away.
            UnsubcribedEvents();
            IsBusy = false;
            Token = "Token: " + _dataService.CurrentUser.Token;
            await Shell.Current.GoToAsync("..");
        }

        private async Task ExitForm()
        {
            UnsubcribedEvents();
            await Shell.Current.GoToAsync("..");
        }

        private void GetToken()
        {
            // Only raises the busy flag; it is lowered again in NewToken when the token message
            // arrives.
            IsBusy = true;
        }

        private async Task CheckPermissions()
        {
            await Task.CompletedTask;
        }
        #endregion
    }
}
