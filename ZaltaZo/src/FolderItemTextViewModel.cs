/*
 * Lets the user view or edit the text of one text-type folder item. The constructor reads the
 * read-only flag and the pending object from the AppShellViewModel parameters. It then replaces
 * those parameters with a one-entry text list and index "0" before building the ContentViewModel.
 * If the pending object is of another type, it is passed back unchanged. Accept copies the entered
 * text into the item, navigates back and broadcasts the item. Cancel only navigates back.
 */
using ZaltaZo.Common;
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class FolderItemTextViewModel : BaseViewModel
    {
        public const string SEND_FOLDERITEMTEXTCHANGE = "ChangedFolderItemText";

		readonly Command _acceptCommand;
		readonly Command _cancelCommand;
		public ICommand NextCommand => _acceptCommand;
		public ICommand BeforeCommand => _cancelCommand;
        private ContentViewModel _contentObject;
		public ContentViewModel ContentObject
		{
			get
			{
				return _contentObject;
			}
		}
        private FolderItem _folderItemEdited;
        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly != value)
                {
                    // TextPlaceholder is derived from IsReadOnly, so it needs its own change
                    // notification after the flag changes.
                    SetProperty(ref _isReadOnly, value, "IsReadOnly");
                    NotifyPropertyChanged("TextPlaceholder");
                }
            }
        }
        public string TextPlaceholder
        {
            get
            {
                if (IsReadOnly) return string.Empty;
                return AppResources.MessageEntry;
            }
        }
        public FolderItemTextViewModel()
        {
            // Both shell parameters must be read before the SetParameter calls below overwrite the
            // shared values.
            _isReadOnly = AppShellViewModel.GetParameterBool();

            _acceptCommand = new Command(async () => await AcceptAsync());
			_cancelCommand = new Command(async () => await CancelAsync());
            Title = AppResources.FolderItemText;
            var parameter = AppShellViewModel.GetParameterObject();
            // A null parameter means a new item and a FolderItem means an existing one; any other
            // object goes straight to ContentViewModel.
            if (parameter == null || parameter.GetType() == typeof(FolderItem))
            {
                var texts = new List<string>();
                int index = 0;
                if (parameter == null)
                {
                    // A new item starts with empty sources, order 0 and the text type id.
                    _folderItemEdited = new FolderItem
                    {
                        ItemSource = string.Empty,
                        OrderItem = 0,
                        ItemSourceLocal = string.Empty,
                        TypeItem = FolderItemEnum.GetFolderItemTextId()
                    };
                    texts.Add(string.Empty);
                }
                else
                {
                    var folderItem = parameter as FolderItem;
                    _folderItemEdited = folderItem;
                    texts.Add(_folderItemEdited.ItemSource);
                }
                // The list always holds exactly one text, so index "0" selects it.
                AppShellViewModel.SetParameterObject(texts);
                AppShellViewModel.SetParameterTxt(index.ToString());
                _contentObject = new ContentViewModel(FolderItemEnum.GetFolderItemTextId());
            }
            else
            {
                AppShellViewModel.SetParameterObject(parameter);
                _contentObject = new ContentViewModel(FolderItemEnum.GetFolderItemTextId());
            }
        }
        async Task CancelAsync()
		{
			await Shell.Current.GoToAsync("..");
        }
        async Task AcceptAsync()
        {
            try
            {
                // In read-only mode Accept does nothing and the page stays open.
                if (IsReadOnly) return;
                // ImageToSend carries the entered text; an empty value shows the required-field
                // message and keeps the page open.
                if (string.IsNullOrEmpty(_contentObject.ImageToSend))
                {
                    DialogService.MessageSimple(Title, string.Format(AppResources.FieldRequired, AppResources.FolderItemText));
                    return;
                }
                _folderItemEdited.ItemSource = _contentObject.ImageToSend;
                // Text containing a hyperlink gets the complement "0:0"; otherwise any earlier
                // complement is cleared.
                if (FuncUtil.HasHyperlink(_contentObject.ImageToSend)) _folderItemEdited.ItemSourceComplement = "0:0";
                else _folderItemEdited.ItemSourceComplement = string.Empty;
                await Shell.Current.GoToAsync("..");
                // Subscribers receive the same FolderItem instance that was edited in place; for
                // an existing item, this is the object that was passed in.
                MessagingCenter.Send<FolderItemTextViewModel, FolderItem>(this, SEND_FOLDERITEMTEXTCHANGE, _folderItemEdited);
                return;
            }
            catch (Exception)
            {
                throw;
            }
		}
	}
}
