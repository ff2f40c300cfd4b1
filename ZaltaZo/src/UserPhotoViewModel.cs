/*
 * Runs the profile step of sign-up: loads the not-yet-validated user and lets the page edit photo
 * and names. On next, it registers the user through the REST service, uploads the photo to Azure
 * Blob Storage and validates the stored code before moving to the code page. RegisterUser drives
 * that flow and calls SaveImage, while the before command records login step 2 and returns to the
 * accounts route. The static download and upload helpers use the same "meetings" container and
 * local image directory.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Azure.Storage.Blobs;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// User photo view model.
    /// </summary>
    public class UserPhotoViewModel : BaseViewModel
    {
        /// <summary>
        /// IMAGE_DEFAULT.
        /// </summary>
        public static string IMAGE_DEFAULT { get; } = "withoutPhoto.png";
        /// <summary>
        /// Gets or sets the image of the user.
        /// </summary>
        /// <value>The image of the user.</value>
        public string ImageUser 
        { 
            get
            {
                return _imageUser;
            }
            set
            {
                // Null or empty becomes empty rather than the default image; other values are
                // trimmed before change notification.
                SetPropertyInterface(ref _imageUser, string.IsNullOrEmpty(value) ? string.Empty : value.Trim());
            }
        }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }
            set => SetPropertyInterface(ref _name, string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim());
        }
        /// <summary>
        /// Gets or sets the lastname.
        /// </summary>
        /// <value>The lastname.</value>
        public string Lastname
        {
            get
            {
                return _lastname;
            }
            set => SetPropertyInterface(ref _lastname, string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim());
        }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Identifier
        {
            get
            {
                return _identifier;
            }
            // Null becomes empty; other values are trimmed and lower-cased, e.g. " AbC " is stored
            // as "abc".
            set => SetPropertyInterface(ref _identifier, value == null ? string.Empty : value.Trim().ToLower());
        }
        /// <summary>
        /// Gets the next command.
        /// </summary>
        /// <value>The next command.</value>
        public ICommand NextCommand
        {
            get { return _nextCommand; }
        }
        /// <summary>
        /// Gets the before command.
        /// </summary>
        /// <value>The before command.</value>
        public ICommand BeforeCommand
        {
            get { return _beforeCommand; }
        }

        /// <summary>
        /// Starts as the default image name, so SaveImage is skipped unless a photo is chosen or
        /// the stored user has one.
        /// </summary>
        private string _imageUser = IMAGE_DEFAULT;
        private string _name = string.Empty;
        private string _lastname = string.Empty;
        private string _identifier = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ZaltaZo.UserPhotoViewModel"/> class.
        /// </summary>
        public UserPhotoViewModel()
        {
            // The commands are created first, so they exist even if loading the user throws; any
            // exception leaves the remaining fields at whatever was set.
            try
            {
                _nextCommand = new Command(async () => await RegisterUser());
                _beforeCommand = new Command(async () => await BeforePage());
                Title = AppResources.UserSignUp;
                _user = _dataService.GetUserNotValid();
                // A stored photo name becomes a full path in the local image directory; no photo
                // shows the default image.
                ImageUser = string.IsNullOrEmpty(_user.PhotoUser) ? IMAGE_DEFAULT : Path.Combine(GroupNewViewModel.DirectoryImages(), _user.PhotoUser);
                Name = _user.Name1;
                Lastname = _user.Name2;
                Identifier = _user.Identifier;
            }
            catch (Exception )
            {
                
            }            
        }

        private async Task BeforePage()
        {
            try
            {
                // Records login step 2 in the stored user and notifies SEND_UPDATEDATAUSERREGISTER
                // subscribers. Only then does the absolute route replace the navigation stack.
                _user.IsLoginStep = 2;
                _dataService.UpdateUser(_user);
                MessagingCenter.Send<object, string>(this, "SEND_UPDATEDATAUSERREGISTER", string.Empty);
                await Shell.Current.GoToAsync("//LoginAccounts1");
            }
            catch (Exception )
            {
            }
        }

        private async Task<bool> RegisterUser()
        {
            // IsBusy ignores repeat taps while a registration runs; the finally block clears it on
            // every exit, including early returns.
            if (IsBusy) return false;
            try
            {                
                IsBusy = true;
                _user.Name1 = Name;
                _user.Name2 = Lastname;
                // An empty Error means the server accepted the registration; StateUser is not
                // used.
                var (Error, StateUser) = await _dataRest.RegisterUserAsync(_user);
                if (string.IsNullOrEmpty(Error))
                {
                    var saveOK = false;
                    // The photo is uploaded only when one other than the default is set; a
                    // non-empty result from SaveImage is shown and stops registration.
                    if (!string.IsNullOrEmpty(_imageUser) && _imageUser != IMAGE_DEFAULT)
                    {
                        var result = await SaveImage();
                        if (string.IsNullOrEmpty(result))
                        {
                            saveOK = true;
                        }
                        else
                        {
                            DialogService.MessageSimple(Title, result);
                            return false;
                        }
                    }
                    else
                    {
                        saveOK = true;
                    }
                    if (saveOK)
                    {
                        // The user is reloaded from the local store before login step 4 is saved.
                        _user = _dataService.GetUserNotValid();
                        _user.IsLoginStep = 4;
                        _dataService.UpdateUser(_user);
                        // The stored code goes through UserRegisterCodeViewModel.ValidCode. An
                        // empty result means success and opens the code page, and any other text
                        // is shown as the error.
                        if (!string.IsNullOrEmpty(_user.Code))
                        {
                            var validationCode = await UserRegisterCodeViewModel.ValidCode(_user.Code, _dataRest, _dataService, _user, false);
                            if (string.IsNullOrEmpty(validationCode))
                            {
                                await Shell.Current.GoToAsync("//LoginCodes2");
                                return true;
                            }
                            else
                            {
                                DialogService.MessageSimple(Title, validationCode);
                                return false;
                            }
                        }
                        else
                        {
                            DialogService.MessageSimple(Title, "Code Empty");
                            return false;
                        }
                    }
                    else
                    {
                        DialogService.MessageSimple(Title, "Code Empty 2");
                        return false;
                    }
                }
                else
                {
                    DialogService.MessageSimple(Title, Error);
                    return false;
                }
            }
            catch (Exception )
            {
                // Any exception shows the generic error message formatted with a fixed code.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "38"));
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task<string> SaveImage()
        {                
            // Returns success without uploading when no image path is set.
            if (string.IsNullOrEmpty(_imageUser)) return string.Empty;
            //El nombre correcto del archivo
            var ext = Path.GetExtension(_imageUser).ToLower();
            // The target name is the user key plus "_1" and the lower-cased source extension, e.g.
            // key K and photo.PNG give K_1.png in the image directory.
            var nameFile = _user.KeyUser + "_1" + ext;
            var path = Path.Combine(GroupNewViewModel.DirectoryImages(), nameFile);
            // A photo not already at that path is compressed by MediaService. It returns the
            // stored file name, from which the path and extension are rebuilt.
            if (_imageUser != path)
            {
                var pathjpeg = Path.ChangeExtension(path, ".jpg");
                var pathlocal = Path.ChangeExtension(path, ext);
                _user.PhotoUser = await MediaService.SaveCompressedImageAsync(_imageUser, pathjpeg, pathlocal);
                path = Path.Combine(GroupNewViewModel.DirectoryImages(), _user.PhotoUser);
                ext = Path.GetExtension(path).ToLower();
            }
            var cnn = GroupNewViewModel.CONNECTION_STRING;
            // The same local file is uploaded under four blob names with suffixes _1 to _4. Each
            // existing blob is deleted first because UploadBlobAsync fails when the name already
            // exists. The stream is rewound before each upload so every copy is read from the
            // start.
            var container = new BlobContainerClient(cnn, "meetings");
            var file = File.OpenRead(path);
            file.Position = 0;
            await container.DeleteBlobIfExistsAsync(_user.KeyUser + "_1" + ext);
            await container.UploadBlobAsync(_user.KeyUser + "_1" + ext, file);
            file.Position = 0;
            await container.DeleteBlobIfExistsAsync(_user.KeyUser + "_2" + ext);
            await container.UploadBlobAsync(_user.KeyUser + "_2" + ext, file);
            file.Position = 0;
            await container.DeleteBlobIfExistsAsync(_user.KeyUser + "_3" + ext);
            await container.UploadBlobAsync(_user.KeyUser + "_3" + ext, file);
            file.Position = 0;
            await container.DeleteBlobIfExistsAsync(_user.KeyUser + "_4" + ext);
            await container.UploadBlobAsync(_user.KeyUser + "_4" + ext, file);
            file.Position = 0;
            // A fifth copy named by key plus extension, without a suffix, goes through
            // GroupNewViewModel.UploadImageInitAsync.
            await GroupNewViewModel.UploadImageInitAsync(file, _user.KeyUser + ext);    
            file.Dispose();
            // Saves login step 4 together with the new PhotoUser to the local store.
            _user.IsLoginStep = 4;
            _dataService.UpdateUser(_user);
            return string.Empty;
        }

        /// <summary>
        /// Downloads the image async.
        /// </summary>
        /// <returns>The image async.</returns>
        /// <param name="nameFile">Name file.</param>
        public static async Task<string> DownloadImageAsync(string nameFile)
        {
            // Null or empty names are returned unchanged without contacting storage.
            if (string.IsNullOrEmpty(nameFile))
            {
                return nameFile;
            }            
            var cnn = GroupNewViewModel.CONNECTION_STRING;
            var container = new BlobContainerClient(cnn, "meetings");
            var blob = container.GetBlobClient(nameFile); 
            var path = Path.Combine(GroupNewViewModel.DirectoryImages(), nameFile);
            // Any local copy is removed before the blob is downloaded to the same path.
            if (File.Exists(path)) File.Delete(path);
            await blob.DownloadToAsync(path);
            // Returns the name it received, not the local path.
            return nameFile;
        }

        /// <summary>
        /// Uploads the image async.
        /// </summary>
        /// <returns>The image async.</returns>
        /// <param name="nameFile">Name file.</param>
        public static async Task UploadImageAsync(string nameFile)
        {            
            // Reads the named file from the local image directory and replaces the blob of the
            // same name in the container.
            var cnn = GroupNewViewModel.CONNECTION_STRING;
            var container = new BlobContainerClient(cnn, "meetings");
            var path = Path.Combine(GroupNewViewModel.DirectoryImages(), nameFile);
            var file = File.OpenRead(path);
            file.Position = 0;
            await container.DeleteBlobIfExistsAsync(nameFile);
            await container.UploadBlobAsync(nameFile, file);
            file.Dispose();
        }        

        private User _user;
        private readonly Command _nextCommand;
        private readonly Command _beforeCommand;
    }
}
