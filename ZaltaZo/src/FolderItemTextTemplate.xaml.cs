/*
 * A reusable row view for one folder item: it shows the item's text, offers a delete button and
 * reacts to taps on the text. The host sets DeleteCommand and IsReadOnly by binding; IsReadOnly
 * hides the delete button through its change callback and is handed on when navigating. A tap
 * opens a link or document when the bound FolderItem qualifies, otherwise falls through to
 * TextTapped. When the binding context changes, the label is styled as a hyperlink for link and
 * document items.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]	
    public partial class FolderItemTextTemplate : ContentView
    {
        public static readonly BindableProperty DeleteCommandProperty = BindableProperty.Create("DeleteCommand", typeof(ICommand), typeof(FolderItemTextTemplate), null, BindingMode.OneWay);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(FolderItemTextTemplate), false, BindingMode.OneWay, 
                                                                                             propertyChanged: SetIsReadOnly);
        /// <summary>
        /// Change callback for IsReadOnly: the delete button shows exactly when the item is
        /// editable, so setting true hides it.
        /// </summary>
        private static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as FolderItemTextTemplate;
            if (view != null)
            {
                view.buttonDelete.IsVisible = !(bool)newValue;
            }
        }

        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public FolderItemTextTemplate()
        {
            InitializeComponent();
        }

        void Button_Clicked(object sender, System.EventArgs e)
        {
            // The bound item itself is the command parameter; with no command bound, the click
            // does nothing.
            DeleteCommand?.Execute(BindingContext);
        }

        async void TextTappedLabel(object sender, System.EventArgs e)
        {
            try
            {
                if (BindingContext is FolderItem item)
                {
                    // Only text items with a non-empty source whose complement HasLink reports as
                    // a link (Item1 of the returned tuple) open as a hyperlink.
                    if (item.TypeItem == FolderItemEnum.GetFolderItemTextId() && !string.IsNullOrEmpty(item.ItemSource) && MessageActionsViewModel.HasLink(item.ItemSourceComplement).Item1)
                    {
                        await MessageActionsViewModel.OpenHyperlink(item.ItemSource, string.Empty);
                    }
                    else if (item.TypeItem == FolderItemEnum.GetFolderItemDocumentId())
                    {
                        await MessageActionsViewModel.OpenDocument(item.ItemSourceLocal, "Pelican");
                    }
                    else
                    {
                        // Every other item, such as a text item without a link, takes the ordinary
                        // open path.
                        TextTapped(sender, e);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        
        async void TextTapped(object sender, System.EventArgs e)
        {
            try
            {
                if (BindingContext is FolderItem item)
                {
                    // A parent view, when set, shows the item in place instead of navigating.
                    if(item.ParentView != null)
                    {
                        await item.ParentView.ViewContentFolderItem(item);
                    }
                    else
                    {
                        // The item and read-only flag are stored on AppShellViewModel before the
                        // route is pushed, as this path passes no navigation arguments.
                        AppShellViewModel.SetParameterObject(item);
                        AppShellViewModel.SetParameterBool(IsReadOnly);
                        await Shell.Current.GoToAsync(nameof(FolderItemTextPage));
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is FolderItem item)
            {
                // Uses the same link and document tests as the tap handler, so the underline marks
                // the items that open something on tap.
                if (MessageActionsViewModel.HasLink(item.ItemSourceComplement).Item1 || item.TypeItem == FolderItemEnum.GetFolderItemDocumentId())
                {
                    imageItem.TextDecorations = TextDecorations.Underline;
                    imageItem.TextColor = ResourceHelper.FindResource<Xamarin.Forms.Color>("MessageHyperlink");
                }
                else
                {
                    // Only the decoration is reset here; the text colour is left as it is.
                    imageItem.TextDecorations = TextDecorations.None;
                }
            }
        }
    }
}
