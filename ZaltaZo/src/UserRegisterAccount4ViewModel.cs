/*
 * Polls the server on a timer until the unvalidated user from the previous step is reported as
 * authorised, and then lets the user continue. The constructor loads the user, marks the view busy
 * with a waiting message and starts a Timer whose callback runs RequiredAuthorization. Each check
 * waits four seconds, asks _dataRest.IsAuthorisedAsync and updates TextWaiting. On approval the
 * timer is disposed and IsNextVisible is set, which also makes any later check return at once.
 * NextCommand disposes the timer, saves login step 3 and navigates to //LoginProfiles2.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    /// <summary>
    /// UserRegisterAccount4ViewModel
    /// </summary>
    public class UserRegisterAccount4ViewModel : BaseViewModel
    {
        private readonly Command _nextCommand;
        private User _userInit;
        private bool _isNextVisible;
        private Timer _timer;

        private string _textWaiting = string.Empty;

        /// <summary>
        /// Create
        /// </summary>
        public UserRegisterAccount4ViewModel()
        {
            try
            {
                _userInit = _dataService.GetUserNotValid();

                _nextCommand = new Command(async () => await NextStep());
                Title = AppResources.UserSignUp;
                // Set here so the busy state shows during the five seconds before the first timer
                // callback runs.
                IsBusy = true;
                TextWaiting = AppResources.UserLookingForAnswer;
                TimeSpan startTimeSpan = TimeSpan.FromSeconds(5);
                TimeSpan periodTimeSpan = TimeSpan.FromMinutes(5);

                // First check after 5 seconds, then one every 5 minutes. The timer is kept in a
                // field and stopped once approval is seen or the next step is taken.
                _timer = new Timer(async e =>
                {
                    await RequiredAuthorization();
                }, null, startTimeSpan, periodTimeSpan);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Command NextCommand
        /// </summary>
        public ICommand NextCommand
        {
            get { return _nextCommand; }
        }

        /// <summary>
        /// IsNextVisible
        /// </summary>
        public bool IsNextVisible
        {
            get { return _isNextVisible; }
            set { SetProperty(ref _isNextVisible, value); }
        }

        /// <summary>
        /// TextWaiting
        /// </summary>
        public string TextWaiting
        {
            get { return _textWaiting; }
            set { SetProperty(ref _textWaiting, value); }
        }

        public string Email
        {
            get { return $"{ AppResources.UserEmail2 }: { _userInit.Email }"; }
        }
        /// <summary>
        /// NextStep
        /// </summary>
        private async Task NextStep()
        {
            try
            {
                // Disposing first stops further callbacks from running RequiredAuthorization after
                // the user has moved on.
                _timer?.Dispose();
                _userInit.IsLoginStep = 3;
                _dataService.UpdateUser(_userInit);
                await Shell.Current.GoToAsync($"//LoginProfiles2");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// RequiredAuthorization
        /// </summary>
        private async Task RequiredAuthorization()
        {
            try
            {
                // Once approval has been seen, a callback that is already queued does nothing.
                if (IsNextVisible) return;
                
                IsBusy = true;

                TextWaiting = AppResources.UserLookingForAnswer;

                // The four-second pause runs while IsBusy is true, so the waiting text stays on
                // screen at least that long before each result.
                await Task.Delay(TimeSpan.FromSeconds(4));

                bool res = await _dataRest.IsAuthorisedAsync(_userInit);
                IsBusy = false;

                if (res)
                {
                    _timer?.Dispose();
                    TextWaiting = AppResources.UserAuthorizacionYes;
                    IsNextVisible = true;
                    return;
                }
                else
                {
                    // A negative answer leaves the timer running, so the next check comes one
                    // five-minute period later.
                    TextWaiting = AppResources.UserAuthorizationNo;
                    return;
                }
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
    }
}
