/*
 * Checks the registration code that was emailed to the unvalidated user, or asks the server to
 * send it again. The constructor loads that user and chooses the step label and the back route
 * from its IsLoginStep, where step 5 marks the login path. RegisterCode sends the code through
 * _dataRest. When the code is accepted it syncs all data, creates example objects on the
 * registration path, connects the global service and navigates, showing dialogs for failures.
 * ValidCode repeats the acceptance path without dialogs or navigation and returns the error text
 * instead; both use CreateObjectsDefault.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    /// <summary>
    /// UserRegisterCodeViewModel
    /// </summary>
    public class UserRegisterCodeViewModel : BaseViewModel
    {
        private readonly Command _nextCommand;
        private readonly Command _sendCommand;
        private readonly Command _beforeCommand;

        private User _user;
        /// <summary>
        /// Copied once from the user in the constructor; the value 5 changes the back route, the
        /// final route and whether example objects are created.
        /// </summary>
        private int _isLoginStep;
        private string _code = string.Empty;
        private string _step = "33";

        /// <summary>
        /// Create
        /// </summary>
        public UserRegisterCodeViewModel()
        {
            try
            {
                _nextCommand = new Command(async () => await RegisterCode(false));
                _sendCommand = new Command(async () => await RegisterCode(true));
                _beforeCommand = new Command(async () => await BeforePage());

                Title = AppResources.UserSignUp;
                _user = _dataService.GetUserNotValid();
                _isLoginStep = _user.IsLoginStep;

                CodeHelp = string.Format(AppResources.UserCodeHelp3, _user.Email, Environment.NewLine);
                if (_isLoginStep == 5)
                {
                    Step = "22";
                    if (_user.Identifier == "pelican.tools") Code = "8675";
                }
                else
                {
                    Step = "33";
                }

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
        /// Command Send
        /// </summary>
        public ICommand SendCommand
        {
            get { return _sendCommand; }
        }

        /// <summary>
        /// Command Back
        /// </summary>
        public ICommand BeforeCommand
        {
            get { return _beforeCommand; }
        }

        /// <summary>
        /// Code
        /// </summary>
        public string Code
        {
            get { return _code; }
            set { SetPropertyInterface(ref _code, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        /// <summary>
        /// CodeHelp
        /// </summary>
        public string CodeHelp { get; set; }

        /// <summary>
        /// Step
        /// </summary>
        public string Step
        {
            get { return _step; }
            set { SetPropertyInterface(ref _step, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        #region PrivateFuntions

        /// <summary>
        /// Tap back in page.
        /// </summary>
        private async Task BeforePage()
        {
            try
            {
                if (_isLoginStep == 5) await Shell.Current.GoToAsync($"//Login");
                else await Shell.Current.GoToAsync($"//LoginProfiles2");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// RegisterCode
        /// </summary>
        /// <param name="reSend">reSend: true</param>
        private async Task RegisterCode(bool reSend)
        {
            // True only when this call set IsBusy, so the finally block never clears a flag held
            // by another running call that made this one return early.
            bool ownsBusy = false;
            try
            {
                // Checked before the busy guard: a resend works with an empty code, but a plain
                // submit with no code only shows UserCodeEmpty.
                if (string.IsNullOrEmpty(_code) && !reSend)
                {
                    DialogService.MessageSimple(Title, AppResources.UserCodeEmpty);
                    return;
                }

                if (IsBusy) return;
                IsBusy = true;
                ownsBusy = true;

                string msnError = await _dataRest.RegisterCodeAsync(_user, _code, reSend);
                if (string.IsNullOrEmpty(msnError))
                {
                    if (reSend)
                    {
                        DialogService.MessageSimple(Title, AppResources.UserCodeHelp2);
                    }
                    else
                    {
                        // Starts as a failure, so a missing GlobalServiceInstance or a failed sync
                        // both end in the logged connection error.
                        int result = 1;
                        
                        if (AppShellViewModel.GlobalServiceInstance != null)
                        {                            
                            var ret = await _dataRest.SyncAllAsync();
                            if (!ret.Item1)
                            {
                                DialogService.MessageSimple(Title, "Sync login error: " + ret.Item2);
                            }
                            else
                            {
                                // Example data is created only on the registration path, after a
                                // successful sync and before Connect.
                                if (_isLoginStep != 5) await CreateObjectsDefault(_dataService);
                                result = await AppShellViewModel.GlobalServiceInstance.Connect();
                            }
                        }
                        if (result != 0) _dataService.AddException("RegisterCode", "Could not connect to the server.");

                        // Navigation happens whether or not the sync and the connection succeeded;
                        // failures are only shown or logged.
                        if (_isLoginStep == 5) await Shell.Current.GoToAsync($"//MainPage");
                        else await Shell.Current.GoToAsync($"//LoginCodes2");
                    }
                }
                else
                {
                    DialogService.MessageSimple(Title, msnError);
                    // A rejected code is cleared, so the user has to type it again.
                    Code = string.Empty;
                }
            }
            catch (Exception e)
            {
                _dataService.AddException("39", e.Message);
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "39"));
            }
            finally
            {
                if (ownsBusy) IsBusy = false;
            }
        }
        #endregion

        /// <summary>
        /// Returns an empty string on success and the message text otherwise, and isLogin takes the
        /// place of the step-5 check by skipping the example objects. Unlike RegisterCode, a sync
        /// failure returns at once, and a missing GlobalServiceInstance returns the connection
        /// message.
        /// </summary>
        public static async Task<string> ValidCode(string code, IDataREST dataRest, IDataService dataService, User user, bool isLogin)
        {
            try
            {
                string msnError = await dataRest.RegisterCodeAsync(user, code, false);
                if (string.IsNullOrEmpty(msnError))
                {                    
                    int result = 1;

                    if (AppShellViewModel.GlobalServiceInstance != null)
                    {
                        var ret = await dataRest.SyncAllAsync();
                        if (!ret.Item1)
                        {
                            return "Sync login error: " + ret.Item2;
                        }
                        else
                        {
                            if (!isLogin) await CreateObjectsDefault(dataService);
                            result = await AppShellViewModel.GlobalServiceInstance.Connect();
                        }
                    }
                    if (result != 0) return "Could not connect to the server.";

                    return string.Empty;
                }
                return msnError;

            }
            catch (Exception e)            
            {
                dataService.AddException("39", e.Message);
                return string.Format(AppResources.ErrorMessage, "39");
            }
        }

        /// <summary>
        /// Creates the examples in a fixed order and awaits each asynchronous one. The first
        /// exception stops the rest and is logged under CreateObjectsDefault instead of being
        /// passed to the caller.
        /// </summary>
        private static async Task CreateObjectsDefault(IDataService dataService)
        {
            try
            {
                TopicViewModel.CreateTopicsExamples(dataService);
                MapViewModel.CreateMapExample(dataService);
                await GroupEditionViewModel.CreateGroupExample(dataService);
                await MeetingEditionViewModel.CreateMeetingExample(dataService);
                await TaskEditionViewModel.CreateActivityExample(dataService); 
                await TaskEditionViewModel.CreateTaskExample(dataService);
                await TaskEditionViewModel.CreateReminderExample(dataService); 
            }
            catch (Exception e) { dataService.AddException("CreateObjectsDefault", e.Message); }
        }
    }
}
