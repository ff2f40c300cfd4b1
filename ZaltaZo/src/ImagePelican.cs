/*
 * Stores an image entry in the ImagePelicans table, grouped by an indexed Theme, and exposes it as
 * an observable, selectable item with an edit command. PhotoGroup holds the stored file name.
 * AssignPhotoGroupLocal turns it into a full path under LibraryViewModel.DirectoryImages(), which
 * is kept only in memory. ImageHeight sizes each image from the current window width.
 */
using ZaltaZo.Common;
using Plugin.AudioRecorder;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Essentials;
using SQLite;
using Newtonsoft.Json;

namespace ZaltaZo
{
    [Table("ImagePelicans")]
    public class ImagePelican : ObservableObject, ISelected
    {
        [JsonIgnore]
        public const string NameTable = "ImagePelicans";

        #region Keys
        [PrimaryKey]
        public string Key { get; set; }

        private string _theme = string.Empty;

        [Indexed]
        public string Theme
        {
            get
            {
                return _theme;
            }
            set
            {
                SetProperty(ref _theme, value);
            }
        }

        #endregion


        #region Properties
        public string Name { get; set; }
        /// <summary>
        /// Set to the construction time for a new instance.
        /// </summary>
        public DateTime DateDownload { get; set; } = DateTime.Now;
        public bool IsLocal { get; set; }
        public string PhotoGroup { get; set; }


        private string _photGroupLocal = string.Empty;
        [Ignore]
        [JsonIgnore]
        public string PhotoGroupLocal
        {
            get
            {
                return _photGroupLocal;
            }
            set
            {

                SetPropertyInterface(ref _photGroupLocal, value);
            }
        }
        [Ignore]
        [JsonIgnore]
        public double ImageHeight
        {
            get
            {
                // Above a width of 600 the height is a third of the width, otherwise half. So 900
                // gives 300, and 600 also gives 300, because 600 is not above the threshold.
                if (AppShellViewModel.WidthWindow > 600)
                {
                    return AppShellViewModel.WidthWindow / 3;
                }
                return AppShellViewModel.WidthWindow / 2;
            }
        }
        #endregion

        #region ISelected
        private string _isSelected = "1";
        [Ignore]
        [JsonIgnore]
        public string IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetPropertyInterface(ref _isSelected, value);
            }
        }

        private string _isSelectedItem = "1";
        [Ignore]
        [JsonIgnore]
        public string IsSelectedItem
        {
            get
            {
                return _isSelectedItem;
            }
            set
            {
                SetPropertyInterface(ref _isSelectedItem, value);
            }
        }
        #endregion

        #region ICommand
        [Ignore]
        [JsonIgnore]
        public ICommand EditCommand { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Copies every stored field plus the resolved local path; selection state and EditCommand
        /// stay as they were.
        /// </summary>
        public void CopyData(ImagePelican image)
        {
            Key = image.Key;
            Theme = image.Theme;
            Name = image.Name;
            PhotoGroup = image.PhotoGroup;
            DateDownload = image.DateDownload;
            IsLocal = image.IsLocal;
            PhotoGroupLocal = image.PhotoGroupLocal;
        }

        /// <summary>
        /// Unlike GroupDialog2.AssignPhotoGroupLocal, this makes no file-existence check and uses
        /// no default image: an empty PhotoGroup gives an empty path.
        /// </summary>
        public void AssignPhotoGroupLocal(bool reinit)
        {
            if (reinit)
            {
                PhotoGroupLocal = string.Empty;
            }
            if (!string.IsNullOrEmpty(PhotoGroup))
            {
                PhotoGroupLocal = Path.Combine(LibraryViewModel.DirectoryImages(), PhotoGroup);
            }
            else
            {
                PhotoGroupLocal = string.Empty;
            }
        }
        #endregion
    }
}
