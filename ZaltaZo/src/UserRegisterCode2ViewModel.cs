/*
 * Shows the current user's photo and full name and completes the registration flow. The
 * constructor reads _dataService.CurrentUser and uses UserPhotoViewModel.IMAGE_DEFAULT when no
 * photo file name is stored. NextCommand marks login step 7, saves it, opens the main page with
 * the help page on top and then connects the global service.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// UserRegisterCode2ViewModel
    /// </summary>
    public class UserRegisterCode2ViewModel : BaseViewModel
    {
        private readonly Command _nextCommand;

        /// <summary>
        /// ImageUser
        /// </summary>
        public string ImageUser { get; set; }

        /// <summary>
        /// User
        /// </summary>
        public User User { get; private set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; } = string.Empty;

        #region Commands

        /// <summary>
        /// Command NextCommand
        /// </summary>
        public ICommand NextCommand
        {
            get { return _nextCommand; }
        }

        #endregion

        /// <summary>
        /// Create
        /// </summary>
        public UserRegisterCode2ViewModel()
        {
            try
            {
                User = _dataService.CurrentUser;
                // The stored photo is a file name, which is joined to the images directory to form
                // a full path.
                ImageUser = string.IsNullOrEmpty(User.PhotoUser) ? UserPhotoViewModel.IMAGE_DEFAULT : Path.Combine(GroupNewViewModel.DirectoryImages(), User.PhotoUser);
                // Trim removes the joining space when either name is empty, so a first name with
                // an empty last name leaves no trailing space.
                Description = (User.Name1 + " " + User.Name2).Trim();

                _nextCommand = new Command(async () => await ContinueHelp());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// ContinueHelp
        /// </summary>
        private async Task ContinueHelp()
        {
            try
            {
                _dataService.CurrentUser.IsLoginStep = 7;
                _dataService.Update(_dataService.CurrentUser);
                // The absolute route resets navigation to the main page before UserHelpPage is
                // pushed on top, and Connect runs only after both steps.
                await Shell.Current.GoToAsync($"//MainPage");
                await Shell.Current.GoToAsync($"UserHelpPage");
                await AppShellViewModel.GlobalServiceInstance.Connect();
            }
            catch (Exception) { }
        }
    }
}
