/*
 * Edits one library image entry. With no navigation parameter it starts a new entry with a
 * placeholder picture and help text; otherwise it takes its data from the ImagePelican passed in.
 * Saving validates theme and picture, then either updates the existing record or copies the
 * picture into the library image directory under the next id and inserts a new one. Save and
 * delete navigate back and then broadcast SEND_IMAGEPELICAN with the key and operation, so
 * listening pages can refresh.
 */
using System;
using System.Threading.Tasks;
using ZaltaZo.Resx;
using Xamarin.Forms;
using System.IO;
using ZaltaZo.Common;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ZaltaZo
{
	public class LibraryImagePelicanViewModel : BaseViewModel
	{
      /// <summary>
      /// Message name for the (key, operation) tuple sent after an add, update or delete.
      /// </summary>
      public const string SEND_IMAGEPELICAN = "SEND_IMAGEPELICAN";
      private ImagePelican _imagePelican = new ImagePelican();
      private readonly Command _saveCommand;
      private readonly Command _deleteCommand;
      private readonly Command _cancelCommand;
      private readonly Command _selectCommand;
      public ICommand SaveCommand { get { return _saveCommand; } }
      public ICommand DeleteCommand { get { return _deleteCommand; } }
      public ICommand CancelCommand { get { return _cancelCommand; } }
      public ICommand SelectCommand { get { return _selectCommand; } }
      public ImagePelican ImagePelican { get { return _imagePelican; } set { SetProperty(ref _imagePelican, value); } }
      public string Help { get; set; }
		public LibraryImagePelicanViewModel() : base()
		{
         _cancelCommand = new Command(async () => await Shell.Current.GoToAsync(".."));
         // Placeholder file name; IsValid treats it as no picture chosen.
         this.ImagePelican.PhotoGroupLocal = "withoutPhoto.png";
         _selectCommand = new Command(async () => await SelectImage());
         _saveCommand = new Command(async () => await SaveImage());
         _deleteCommand = new Command(async () => await DeleteImage());
         Title = AppResources.MessageExploreLibrary;
         ImagePelican parr = AppShellViewModel.GetParameterObject() as ImagePelican;
         if (parr is null)
            Help = AppResources.LibraryHelp;
         else
         {
            // Data is copied into this view model's own instance instead of storing the passed
            // object.
            this.ImagePelican.CopyData(parr);
            Help = string.Empty;
         }
      }
      private async Task SelectImage()
      {
         try
         {
            // Only new entries can pick a photo; once Key is set the command does nothing. An
            // empty result, such as a cancelled capture, keeps the current picture.
            if (string.IsNullOrEmpty(this.ImagePelican.Key))
            {
               string photo = await MediaService.TakePhotoAsync();
               if (!string.IsNullOrEmpty(photo))
                  this.ImagePelican.PhotoGroupLocal = photo;
            }
         }
         catch (System.Exception)
         {
            MediaService.MessageError();
         }
      }
      /// <summary>
      /// Returns the first failing rule as a message, theme before picture, or an empty string when
      /// both are set.
      /// </summary>
      private string IsValid()
      {
         if (string.IsNullOrEmpty(this.ImagePelican.Theme))
            return string.Format(AppResources.FieldRequired, AppResources.LibraryTheme);
         else if (string.IsNullOrEmpty(this.ImagePelican.PhotoGroupLocal) || this.ImagePelican.PhotoGroupLocal == "withoutPhoto.png")
            return string.Format(AppResources.FieldRequired, AppResources.FolderItemImage);
         else
            return string.Empty;
      }
      private async Task SaveImage()
      {
         // Ignores a second tap while a save is in progress.
         if (IsBusy)
            return ;
         try
         {
            string error = IsValid();
            if (!string.IsNullOrEmpty(error))
            {
               DialogService.MessageSimple(this.Title, error);
               return ;
            }
            IsBusy = true;
            if (!string.IsNullOrEmpty(this.ImagePelican.Key)) //update
            {
               // An edit with no changes just closes the page, with no write and no message.
               if (!this.ImagePelican.ThereWereChanges)
               {
                  await Shell.Current.GoToAsync("..");
                  return ;
               }
               this.ImagePelican.DateDownload = System.DateTime.Now;
               _dataService.DataServiceMessages.UpdateImagePelican(this.ImagePelican);
               await Shell.Current.GoToAsync("..");
               MessagingCenter.Send(this, SEND_IMAGEPELICAN, (this.ImagePelican.Key, GroupTypeOperation.Update));
            }
            else
            {
               // The new id serves as both the record key and the stored file name: id 42 with a
               // .jpg source gives 42.jpg in the library image directory.
               long newId = _dataService.DataServiceSync.GetNextId("ImagePelicans", "ImagePelicans");
               string fileExtension = Path.GetExtension(this.ImagePelican.PhotoGroupLocal);
               string uploadingDir = Path.Combine(LibraryViewModel.DirectoryImages(), newId.ToString() + fileExtension);
               ImagePelican imageNew = new ImagePelican() { Key = newId.ToString(), Theme = this.ImagePelican.Theme, Name = string.Empty, IsLocal = true, DateDownload = System.DateTime.Now };
               (string image, bool success) imres = await GroupNewViewModel.CopyImage(this.ImagePelican.PhotoGroupLocal, uploadingDir);
               // If the copy fails, no record is inserted, an error is shown and the page stays open.
               if (imres.success)
               {
                  imageNew.PhotoGroup = imres.image;
                  _dataService.Insert<ImagePelican>(imageNew);
               }
               else
               {
                  DialogService.MessageSimple(this.Title, string.Format(AppResources.ErrorMessage, "117"));
                  return ;
               }
               await Shell.Current.GoToAsync("..");
               MessagingCenter.Send(this, SEND_IMAGEPELICAN, (imageNew.Key, GroupTypeOperation.Add));
            }
         }
         catch (Exception)
         {
            IsBusy = false;
            DialogService.MessageSimple(this.Title, string.Format(AppResources.ErrorMessage, "117"));
         }
         finally
         {
            IsBusy = false;
         }
      }
      /// <summary>
      /// An unsaved entry has nothing to delete and the page only closes. Otherwise the picture
      /// file is deleted before the record, and the page closes before the Delete message is sent.
      /// </summary>
      private async Task DeleteImage()
      {
         try
         {
            if (string.IsNullOrEmpty(this.ImagePelican.Key))
            {
               await Shell.Current.GoToAsync("..");
               return ;
            }
            File.Delete(this.ImagePelican.PhotoGroupLocal);
            _dataService.Delete<ImagePelican>(this.ImagePelican);
            await Shell.Current.GoToAsync("..");
            MessagingCenter.Send(this, SEND_IMAGEPELICAN, (this.ImagePelican.Key, GroupTypeOperation.Delete));
         }
         catch (Exception)
         {
            DialogService.MessageSimple(this.Title, string.Format(AppResources.ErrorMessage, "117"));
         }
      }
   }
}
