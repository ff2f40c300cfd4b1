/*
 * Picks one of four externally set data templates for a list item by comparing FolderItem.TypeItem
 * with the ids that FolderItemEnum returns.
 */
using Xamarin.Forms;

namespace ZaltaZo
{
    public class TypeFolderItemTemplateSelector : DataTemplateSelector
    {
        public TypeFolderItemTemplateSelector()
        {
        }

        public DataTemplate FolderItemImageTemplate { get; set; }

        public DataTemplate FolderItemTextTemplate { get; set; }

        public DataTemplate FolderItemAudioTemplate { get; set; }

        public DataTemplate FolderItemMapTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // An item that is not a FolderItem gets no template, and so does an item whose type
            // matches none of the ids.
            var folderItem = item as FolderItem;

            if (folderItem == null)
            {
                return null;
            }

            if (folderItem.TypeItem == FolderItemEnum.GetFolderItemImageId())
            {
                return this.FolderItemImageTemplate;
            }
            else if (folderItem.TypeItem == FolderItemEnum.GetFolderItemTextId() || folderItem.TypeItem == FolderItemEnum.GetFolderItemDocumentId())
            {
                return this.FolderItemTextTemplate;
            }
            else if (folderItem.TypeItem == FolderItemEnum.GetFolderItemAudioId())
            {
                return this.FolderItemAudioTemplate;
            }
            else if (folderItem.TypeItem == FolderItemEnum.GetFolderItemLocationId())
            {
                return this.FolderItemMapTemplate;
            }

            return null;
        }
    }
}
