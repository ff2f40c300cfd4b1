/*
 * A reusable view for an audio folder item exposes two bindable properties: a delete command and a
 * read-only flag. Changing the flag hides or shows the delete button. Clicking that button runs
 * the command with the view's binding context, and tapping the text asks the item's parent view to
 * show the item's content.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderItemAudioTemplate : ContentView
    {
        /// <summary>
        /// No default value is given, so the command stays null until bound, and Button_Clicked
        /// then does nothing.
        /// </summary>
        public static readonly BindableProperty DeleteCommandProperty =
          BindableProperty.Create(propertyName: "DeleteCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(FolderItemAudioTemplate));


        public FolderItemAudioTemplate()
        {
            InitializeComponent();

        }

        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(propertyName: "IsReadOnly",
            returnType: typeof(Boolean),
            declaringType: typeof(FolderItemAudioTemplate),
            defaultValue: false,
            propertyChanged: SetIsReadOnly);


        /// <summary>
        /// Runs when IsReadOnly changes: true hides buttonDelete and false shows it again.
        /// </summary>
        private static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            var myFolderItemImageTemplate = bindable as FolderItemAudioTemplate;

            if (myFolderItemImageTemplate != null)
            {
                myFolderItemImageTemplate.buttonDelete.IsVisible = !((bool)newValue);
            }

        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            if (DeleteCommand != null)
            {
                // The command receives the bound item, not this view, as its parameter.
                DeleteCommand.Execute(this.BindingContext);
            }
        }

        /// <summary>
        /// Nothing happens unless the binding context is a FolderItem whose ParentView is set.
        /// </summary>
        private async void TextTapped(object sender, EventArgs e)
        {
            var folderitem = this.BindingContext as FolderItem;
            if (folderitem != null)
            {
                if (folderitem.ParentView != null)
                {
                    await folderitem.ParentView.ViewContentFolderItem(folderitem);
                }
            }
        }
    }
}
