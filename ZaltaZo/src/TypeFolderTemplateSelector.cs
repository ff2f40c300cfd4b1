/*
 * Chooses between a selected and an unselected template by whether the item's IsSelected equals
 * the string "1". Any other value, including null, gives the unselected template.
 */
using Xamarin.Forms;

namespace ZaltaZo
{
    public class TypeFolderTemplateSelector : DataTemplateSelector
    {
        public TypeFolderTemplateSelector()
        {
        }

        public DataTemplate FolderListNewsSelectTemplate { get; set; }

        public DataTemplate FolderListNewsTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must implement ISelected: otherwise the as-cast yields null, and reading
            // IsSelected then throws.
            if ((item as ISelected).IsSelected == "1")
            {
                return this.FolderListNewsSelectTemplate;
            }

            return this.FolderListNewsTemplate;
        }
    }
}
