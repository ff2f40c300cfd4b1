/*
 * Shows the current user's account data and opens the edit screen for a chosen field.
 * ActionCommand stores its string parameter as the navigation text and opens UserEditionPage,
 * whose view model reads that text as its mode. On construction it subscribes to SEND_UserChanged,
 * and when a message carries the current user's key it copies the identifier, email, country and
 * phone back from the data service.
 */
using System;
using System.Threading.Tasks;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Windows.Input;

namespace ZaltaZo
{
    public class UserViewModel : BaseViewModel
    {

        private bool _isVisibleViewModel;
        public bool IsVisibleViewModel
        {
            get { return _isVisibleViewModel; }
            set { SetPropertyInterface(ref _isVisibleViewModel, value); }
        }



        public User User { get; private set; }

        protected Command _actionCommand;

        public ICommand ActionCommand => _actionCommand;

        #region Constructor
        public UserViewModel()
        {
            // Holds the data service's current user object, which UpdateUser refreshes field by
            // field.
            User =  _dataService.CurrentUser;

            _actionCommand = new Command<string>(async (id) => await ChangePage(id));

            SubcribedEvents();
        }

        #endregion


        #region Methods
        public override void SubcribedEvents()
        {
            base.SubcribedEvents();
            
            MessagingCenter.Subscribe<UserEditionViewModel, string>
                                    (this, UserEditionViewModel.SEND_UserChanged, UpdateUser);
        }

        public override void UnsubcribedEvents()
        {
            base.UnsubcribedEvents();

            MessagingCenter.Unsubscribe<UserEditionViewModel, string>(this, UserEditionViewModel.SEND_UserChanged);
        }

        private void UpdateUser(UserEditionViewModel model, string arg2)
        {
            // Messages carrying any other user key are ignored.
            if (_dataService.CurrentUser.KeyUser == arg2)
            {
                User.Identifier = _dataService.CurrentUser.Identifier;
                User.Email = _dataService.CurrentUser.Email;
                User.Country = _dataService.CurrentUser.Country;
                User.PhoneNumber1 = _dataService.CurrentUser.PhoneNumber1;
            }
        }

        private async Task ChangePage(string id)
        {
            // The id becomes UserEditionViewModel's mode, "1" to "4", read in its constructor.
            AppShellViewModel.SetParameterTxt(id);
            await Shell.Current.GoToAsync("UserEditionPage");
        }
        #endregion
    }
}
