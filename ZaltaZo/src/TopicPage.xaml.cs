/*
 * Builds a page bound to a newly created TopicViewModel. When that model's topic already has a
 * non-empty key, it adds a secondary toolbar icon that runs the model's delete command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicPage : ContentPage
    {
        private TopicViewModel _vm;

        public TopicPage()
        {
            InitializeComponent();
            _vm = new TopicViewModel();

            BindingContext = _vm;

            // The check runs once, in the constructor, so a key set later does not add the item.
            if (!string.IsNullOrEmpty(_vm.Topic.Key))
            {
                var delete = new ToolbarItem();

                delete.Order = ToolbarItemOrder.Secondary;

                delete.IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF1C0",
                    Size = 26
                };

                delete.Command = _vm.DeleteCommand;

                ToolbarItems.Add(delete);
            }
        }
    }
}
