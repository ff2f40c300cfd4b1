/*
 * Hosts two tabs, the user's account (User) and their profiles (Profiles), and switches visibility
 * between them. TabSelectedCommand converts its string parameter to a tab number, and ChangeView
 * shows that child, hides the other and raises TabChangedEvent with the number as the sender.
 * Hiding this view model hides both children, and showing it again restores the tab stored in
 * PositionNow.
 */
using System;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class UserGeneralViewModel : BaseViewModel
    {
        #region Fields/Properties/Actions

        private Command _tabSelectedCommand;

        private bool _isVisibleViewModel;

        public UserViewModel User { get; set; } = new UserViewModel();
        
        public ProfilesViewModel Profiles { get; set; } = new ProfilesViewModel();

        public ICommand TabSelectedCommand => _tabSelectedCommand;

        public bool IsVisibleViewModel
        {
            get { return _isVisibleViewModel; }
            set
            {
                if (_isVisibleViewModel != value)
                {
                    SetPropertyInterface(ref _isVisibleViewModel, value); 
                    if (!_isVisibleViewModel)
                    {
                        User.IsVisibleViewModel = false;
                        Profiles.IsVisibleViewModel = false;                        
                    }
                    else
                    {
                        ChangeView(PositionNow);
                    }
                }
            }
        }



        public int PositionNow { get; private set; } = -1;

        public event EventHandler TabChangedEvent;


        #endregion

        #region Constructor
        public UserGeneralViewModel()
        {
            // Set through the field so the setter's ChangeView call does not run before
            // PositionNow is assigned.
            _isVisibleViewModel = true;

            Title = AppResources.UserMy;

            // A parameter such as "1" selects the profiles tab; values other than 0 and 1 only
            // update PositionNow.
            _tabSelectedCommand = new Command<string>((p) => ChangeView(Convert.ToInt16(p)));

            PositionNow = 0;
            ChangeView(PositionNow);
        }

        #endregion


        private void ChangeView(int position)
        {
            PositionNow = position;

            switch (position)
            {
                case 0:
                    User.IsVisibleViewModel = true;
                    Profiles.IsVisibleViewModel = false;
                    // The tab number is passed as the sender, and the event args are null.
                    TabChangedEvent?.Invoke(0, null);
                    break;
                case 1:
                    Profiles.IsVisibleViewModel = true;
                    User.IsVisibleViewModel = false;
                    TabChangedEvent?.Invoke(1, null);
                    break;
            }            
        }
    }
}
