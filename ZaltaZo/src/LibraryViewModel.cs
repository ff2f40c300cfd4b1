/*
 * Shows a list of pelican images from either local storage or a server catalog grouped by theme,
 * and lets the user pick one to hand back to the page that opened it. The constructor wires the
 * commands, fills Images with the local set through OperationInit and subscribes to add, update
 * and delete messages from the image editor. ImageOperation applies those messages to the list in
 * place. ThemeAction loads the server catalog once into _listServer, offers its themes plus the
 * local entry, and replaces the contents of Images on the main thread. Picking a server image
 * downloads it into the local images folder and stores a new record before its path is broadcast
 * with SEND_IMAGESELECTED.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class LibraryViewModel : BaseViewModelList
    {
        #region "Variables y constantes"

        /// <summary>
        /// Message name sent with the chosen image's local path after navigating back; a receiver
        /// must subscribe with this same string and sender type.
        /// </summary>
        public const string SEND_IMAGESELECTED = "LibraryImageSelected";

        /// <summary>
        /// Starts as the local label, matching the local list that OperationInit loads.
        /// ImageOperation and ThemeAction compare against this label to tell whether the local set
        /// is on screen.
        /// </summary>
        private string _theme = AppResources.LibraryLocal;
        /// <summary>
        /// Tells ThemeAction whether to attach the edit command and local photo to each item it
        /// shows.
        /// </summary>
        private bool _isLocal = true;

        private readonly Command _themeCommand;
        private readonly Command _newCommand;
        private readonly Command _editCommand;

        /// <summary>
        /// Server catalog cached after the first successful GetLibraryPelican. It stays null after
        /// a failed call, so the next theme request tries again.
        /// </summary>
        private List<ImagePelican> _listServer;

        #endregion

        #region "Commands"

        public ICommand ThemeCommand => _themeCommand;
        public ICommand NewCommand => _newCommand;

        #endregion

        #region "Propiedades"

        /// <summary>
        /// Folder name under the app data directory where downloaded images are stored;
        /// DirectoryImages builds the full path from it.
        /// </summary>
        public const string IMAGES_LIBRARY = "LibraryPelican";

        public string Theme
        {
            get => _theme;
            set => SetPropertyInterface(ref _theme, value);
        }
        public bool IsLocal { get => _isLocal; set => SetPropertyInterface(ref _isLocal, value); }
        public ObservableCollection<ImagePelican> Images { get; set; } = new ObservableCollection<ImagePelican>();

        #endregion

        #region "Constructor"

        public LibraryViewModel()
        {
            Title = AppResources.MessageExploreLibrary;

            //Commands
            _themeCommand = new Command(async () => await ThemeAction(string.Empty));
            _newCommand = new Command(async () => await NewImage());
            // Generic over the tapped ImagePelican and attached to each local item, so every row
            // carries its own edit binding.
            _editCommand = new Command<ImagePelican>(async (image) => await EditImage(image));

            LoadEmptyList();
            // Reads the local images synchronously, but Images is filled later in a main-thread
            // callback.
            OperationInit();
            SubcribedEvents();
        }

        #endregion

        #region "Eventos y acciones asincrónicas"

        public override void SubcribedEvents()
        {
            base.SubcribedEvents();

            // The handler receives the image key and the operation as a tuple. The Send call must
            // use the same sender type, tuple type and message name, or the message is not
            // delivered here.
            MessagingCenter.Subscribe<LibraryImagePelicanViewModel, (string, GroupTypeOperation)>(this, "SEND_IMAGEPELICAN", ImageOperation);
        }

        public override void UnsubcribedEvents()
        {
            base.UnsubcribedEvents();

            // Must mirror the Subscribe type arguments and message name exactly to remove that
            // subscription.
            MessagingCenter.Unsubscribe<LibraryImagePelicanViewModel, (string, GroupTypeOperation)>(this, "SEND_IMAGEPELICAN");
        }

        private async Task EditImage(ImagePelican image)
        {
            try
            {
                if (image != null)
                {
                    // The image is placed in the shared parameter slot before navigation so the
                    // editor page can read it.
                    AppShellViewModel.SetParameterObject(image);
                    await Shell.Current.GoToAsync("LibraryImagePelicanPage");
                }
            }
            catch { }
        }

        /// <summary>
        /// async void because it is a MessagingCenter callback. Any exception stops at the outer
        /// catch.
        /// </summary>
        private async void ImageOperation(LibraryImagePelicanViewModel model, (string, GroupTypeOperation) tuple)
        {
            try
            {
                if (Images == null)
                    return;

                // Entry already shown with the same key, removed so it can be replaced; null when
                // the image is new or not displayed.
                ImagePelican itemImage = Images.FirstOrDefault(x => x.Key == tuple.Item1);

                switch (tuple.Item2)
                {
                    case GroupTypeOperation.Add:
                    case GroupTypeOperation.Update:

                        // When a server theme is on screen, switching to local reloads the whole
                        // list from the store, which already holds the change, so no in-place edit
                        // is done.
                        if (Theme != AppResources.LibraryLocal)
                        {
                            await ThemeAction(AppResources.LibraryLocal);
                            return;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                IsRefreshing = true;

                                if (itemImage != null)
                                    Images.Remove(itemImage);

                                // Fresh copy read by key from the local store.
                                ImagePelican image = _dataService.DataServiceMessages.GetImagePelican(tuple.Item1);

                                if (image != null)
                                {
                                    image.AssignPhotoGroupLocal(false);
                                    int ind = 0;

                                    // Finds the insertion index for a list ordered by theme
                                    // ascending, then by download date descending. Example: [A
                                    // date 5, A date 3, B date 9] and a new A dated 4: index 0
                                    // passes, index 1 breaks because 3 < 4, giving A5, A4, A3, B9.
                                    foreach (ImagePelican image1 in Images)
                                    {
                                        if (image1.Theme.CompareTo(image.Theme) > 0 || image1.DateDownload < image.DateDownload)
                                            break;

                                        ind++;
                                    }

                                    // A record read from the store carries no command, so the edit
                                    // command is attached here.
                                    image.EditCommand = _editCommand;
                                    Images.Insert(ind, image);
                                }
                            }
                            catch { }
                            finally
                            {
                                IsRefreshing = false;
                            }
                        });

                        break;

                    case GroupTypeOperation.Delete:

                        // A UI update is queued only when the deleted key is currently shown.
                        if (itemImage != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    IsRefreshing = true;

                                    if (itemImage != null)
                                        Images.Remove(itemImage);

                                }
                                catch { }
                                finally
                                {
                                    IsRefreshing = false;
                                }
                            });
                        }
                        break;

                    default:
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// An empty themeSelected opens a picker; a non-empty value switches directly, as
        /// ImageOperation does.
        /// </summary>
        private async Task ThemeAction(string themeSelected)
        {
            string resultOption;

            try
            {
                // Fetches the catalog on first use. On failure the method returns without any
                // message.
                if (_listServer == null)
                {
                    (bool Result, string Message, List<ImagePelican> listServer) = await _dataRest.GetLibraryPelican();

                    if (Result)
                        _listServer = listServer;
                    else
                        return;
                }

                resultOption = string.Empty;

                if (string.IsNullOrEmpty(themeSelected))
                {
                    // Distinct server themes in alphabetical order, with the local label appended
                    // last.
                    List<string> itemsTheme = _listServer.OrderBy(x => x.Theme).Select(x => x.Theme).Distinct().ToList();
                    itemsTheme.Add(AppResources.LibraryLocal);

                    string choosenTheme = await DialogService.MessageActionSheetAsync(Title, itemsTheme.ToArray());

                    // An empty choice is ignored by the check below.
                    resultOption = choosenTheme;
                }
                else
                {
                    resultOption = themeSelected;
                }

                // Picking the theme already displayed changes nothing.
                if (!string.IsNullOrEmpty(resultOption) && resultOption != Theme)
                {
                    List<ImagePelican> listResult;

                    if (resultOption == AppResources.LibraryLocal)
                    {
                        listResult = _dataService.DataServiceMessages.GetImagePelicans();
                        IsLocal = true;
                    }
                    else
                    {
                        // Server items of the chosen theme, ordered by name.
                        listResult = _listServer.Where(x => x.Theme == resultOption).OrderBy(x => x.Name).ToList();
                        IsLocal = false;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            IsRefreshing = true;
                            Images.Clear();

                            foreach (ImagePelican image in listResult)
                            {
                                // Only local items get the edit command and local photo; server
                                // items are shown as received.
                                if (IsLocal)
                                {
                                    image.EditCommand = _editCommand;
                                    image.AssignPhotoGroupLocal(false);
                                }

                                Images.Add(image);
                            }

                            // Set inside the main-thread block, after the list has been replaced.
                            Theme = resultOption;
                        }

                        catch { }

                        finally
                        {
                            IsRefreshing = false;
                        }
                    });

                }
            }
            catch { }
        }

        private void OperationInit()
        {
            List<ImagePelican> listInit = null;

            try
            {
                // If the local read throws, Images keeps whatever it held.
                listInit = _dataService.DataServiceMessages.GetImagePelicans();
            }
            catch
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    IsRefreshing = true;
                    Images.Clear();

                    foreach (ImagePelican image in listInit)
                    {
                        image.EditCommand = _editCommand;

                        image.AssignPhotoGroupLocal(false);
                        Images.Add(image);
                    }
                }

                catch { }

                finally
                {
                    IsRefreshing = false;
                }
            });
        }

        #endregion

        #region "Métodos"

        /// <summary>
        /// Calls AppShellRoutes.CreateDirectory on the path each time before returning it.
        /// </summary>
        public static string DirectoryImages()
        {
            string result = System.IO.Path.Combine(FileSystem.AppDataDirectory, IMAGES_LIBRARY);
            AppShellRoutes.CreateDirectory(result);

            return result;
        }

        #endregion

        #region "Acciones"

        public override async Task SelectedItemAction()
        {
            try
            {
                if (SelectedItem != null)
                {
                    if (SelectedItem is ImagePelican image)
                    {
                        // A local image needs no copy: go back and send its existing path.
                        if (image.IsLocal)
                        {
                            await Shell.Current.GoToAsync("..");
                            MessagingCenter.Send(this, SEND_IMAGESELECTED, image.PhotoGroupLocal);
                        }
                        else
                        {
                            #region "Copiar la imagen hasta local y guardarla"

                            // The new id is both the record key and the file name. For example, id
                            // 42 with a ".gif" source gives "42.gif" in the images folder.
                            long newId = _dataService.DataServiceSync.GetNextId("ImagePelicans", "ImagePelicans");
                            string extension = System.IO.Path.GetExtension(image.PhotoGroupLocal);
                            string localFile = System.IO.Path.Combine(DirectoryImages(), newId.ToString() + extension);

                            ImagePelican imageNew = new ImagePelican()
                            {
                                Key = newId.ToString(),
                                Theme = image.Theme,
                                Name = image.Name,
                                IsLocal = true,
                                PhotoGroupLocal = localFile,
                                PhotoGroup = newId.ToString() + extension,
                                DateDownload = DateTime.Now,
                            };

                            // The download is awaited before the insert, so if it throws, no
                            // record is stored and the error dialog appears.
                            await ImagesDownloaderService.DownloadGifAsync(image.PhotoGroupLocal, localFile);
                            _dataService.Insert(imageNew);

                            #endregion

                            //Para ir a lista del mensaje
                            await Shell.Current.GoToAsync("..");
                            // Sent after navigating back, so the previous page is active when the
                            // path arrives.
                            MessagingCenter.Send(this, SEND_IMAGESELECTED, imageNew.PhotoGroupLocal);
                        }
                    }
                }
            }
            catch
            {
                // Any failure in the copy, the insert or the navigation shows the generic error
                // with its code.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "116"));
            }
        }

        private async Task NewImage()
        {
            try
            {
                await Shell.Current.GoToAsync("LibraryImagePelicanPage");
            }
            catch { }
        }

        #endregion
    }
}
