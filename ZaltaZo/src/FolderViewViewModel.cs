/*
 * Fetches a folder by its key from the groups data service and exposes it for binding, along with
 * an item collection and a count. If no folder matches, the constructor returns early, so
 * ParentPage stays null.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class FolderViewViewModel : BaseViewModel
    {
        public Folder _folder;
        public Folder Folder
        {
            get
            {
                return _folder;
            }
        }
        private int _countItems;
        public FolderEditionViewModel ParentPage { get; set; }
        public int CountItems
        {
            get => _countItems;
            set => SetPropertyInterface(ref _countItems, value, "CountItems");
        }
        public ObservableCollection<FolderItem> ItemsList { get; set; } = new ObservableCollection<FolderItem>();
        
        public FolderViewViewModel(string keyGroup)
        {
            _folder = _dataService.DataServiceGroups.GetFolder(keyGroup);
            if (_folder == null)
            {
                return;
            }
            // The "as" cast yields null when the shell's parent page is not a
            // FolderEditionViewModel.
            ParentPage = AppShellViewModel.GetParameterParentPage() as FolderEditionViewModel;
        }
    }
}
