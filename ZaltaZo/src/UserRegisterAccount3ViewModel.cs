/*
 * Collects the first and last name plus optional comments for the locally stored unvalidated user
 * and sends them to the server for authorization. The constructor loads that user record once into
 * _userInit. NextCommand checks the two required names, copies all three fields onto the record
 * and sends it through _dataRest; it navigates to //LoginAccounts4 only when the server answers
 * with an empty string. BeforeCommand sets the record's login step to 2 and saves it. It then
 * broadcasts SEND_UPDATEDATAUSERREGISTER so the registration view model reloads its fields from
 * the database, and navigates to //LoginAccounts1.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    /// <summary>
    /// UserRegisterAccount3ViewModel
    /// </summary>
    public class UserRegisterAccount3ViewModel : BaseViewModel
    {
        private readonly Command _nextCommand;
        private readonly Command _beforeCommand;

        /// <summary>
        /// The unvalidated user loaded in the constructor; both commands change and reuse this same
        /// instance rather than reading it again.
        /// </summary>
        private User _userInit;

        private string _name = string.Empty;
        private string _lastname = string.Empty;
        private string _comments = string.Empty;

        /// <summary>
        /// Create
        /// </summary>
        public UserRegisterAccount3ViewModel()
        {
            try
            {
                _userInit = _dataService.GetUserNotValid();
                _beforeCommand = new Command(async () => await BeforePage());
                _nextCommand = new Command(async () => await RequiredAuthorization());

                Title = AppResources.UserSignUp;

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            // Null or empty input is stored as an empty string and other input is trimmed, so a
            // name of only spaces becomes empty and IsValid reports it as missing.
            set { SetPropertyInterface(ref _name, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        /// <summary>
        /// Lastname
        /// </summary>
        public string Lastname
        {
            get { return _lastname; }
            set { SetPropertyInterface(ref _lastname, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        /// <summary>
        /// Comments
        /// </summary>
        public string Comments
        {
            get { return _comments; }
            // Comments use SetProperty instead of SetPropertyInterface and are not checked by
            // IsValid, so they may stay empty.
            set { SetProperty(ref _comments, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        }

        public string Email
        {
            get { return $"{ AppResources.UserEmail2 }: { _userInit.Email }"; }
        }

        /// <summary>
        /// Command NextCommand
        /// </summary>
        public ICommand NextCommand
        {
            get { return _nextCommand; }
        }

        /// <summary>
        /// Command BeforeCommand
        /// </summary>
        public ICommand BeforeCommand
        {
            get { return _beforeCommand; }
        }

        /// <summary>
        /// BeforePage
        /// </summary>
        /// <returns></returns>
        private async Task BeforePage()
        {
            try
            {
                // Step 2 is saved before the message is sent because the registration view model's
                // UpdateData reads this record back from _dataService when it receives the
                // message.
                _userInit.IsLoginStep = 2;
                _dataService.UpdateUser(_userInit);
                MessagingCenter.Send<object, string>(this, "SEND_UPDATEDATAUSERREGISTER", string.Empty);
                await Shell.Current.GoToAsync($"//LoginAccounts1");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// IsValid
        /// </summary>
        /// <returns></returns>
        private string IsValid()
        {
            // Returns the message for the first missing field, name before last name; an empty
            // string means both are present.
            if (string.IsNullOrEmpty(Name)) return string.Format(AppResources.FieldRequired, AppResources.UserName2);
            if (string.IsNullOrEmpty(Lastname)) return string.Format(AppResources.FieldRequired, AppResources.UserLastName);
            return string.Empty;
        }

        /// <summary>
        /// Register account in servidor
        /// </summary>
        private async Task RequiredAuthorization()
        {
            // The check sits before the try block, so a repeated tap while a request is running
            // returns at once and leaves IsBusy as it is.
            if (IsBusy) return;
            try
            {
                string msnError = IsValid();
                if (msnError != string.Empty)
                {
                    DialogService.MessageSimple(Title, msnError);
                    return;
                }

                IsBusy = true;

                _userInit.Name1 = Name;
                _userInit.Name2 = Lastname;
                _userInit.Comments = Comments;

                // A null or empty result means the server accepted the request; any other text is
                // the error shown to the user.
                string result = await _dataRest.RegisterAuthorizationAsync(_userInit);
                if (string.IsNullOrEmpty(result))
                {
                    await Shell.Current.GoToAsync($"//LoginAccounts4");
                }
                else
                {
                    DialogService.MessageSimple(Title, result);
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                // Any exception, including a failed call to the server, shows the generic error
                // message with code 109.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "109"));
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
