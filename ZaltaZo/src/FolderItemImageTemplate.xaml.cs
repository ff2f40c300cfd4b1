/*
 * Shows a single folder item's image in a Xamarin.Forms view, with a delete button beside it.
 * Three bindable properties drive the view. IsReadOnly hides or shows the button, AspectImage sets
 * the image's Aspect, and DeleteCommand runs with the view's binding context when the button is
 * clicked. Tapping the image passes the bound FolderItem to its ParentView for display.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading;
using System.Windows.Input;
using FFImageLoading.Work;
using FFImageLoading.Forms;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderItemImageTemplate : ContentView
    {

        /// <summary>
        /// No default is given, so this stays null until bound, and Button_Clicked checks for that.
        /// </summary>
        public static readonly BindableProperty DeleteCommandProperty =
            BindableProperty.Create(
                propertyName: nameof(DeleteCommand),
                returnType: typeof(ICommand),
                declaringType: typeof(FolderItemImageTemplate));

        /// <summary>
        /// SetIsReadOnly runs only when the value changes, so leaving it at the default false never
        /// touches the button.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(
                propertyName: nameof(IsReadOnly),
                returnType: typeof(bool),
                declaringType: typeof(FolderItemImageTemplate),
                defaultValue: false,
                propertyChanged: SetIsReadOnly);

        /// <summary>
        /// The callback fires only when the value changes from AspectFit.
        /// </summary>
        public static readonly BindableProperty AspectImageProperty =
            BindableProperty.Create(
                propertyName: nameof(AspectImage),
                returnType: typeof(Aspect),
                declaringType: typeof(FolderItemImageTemplate),
                defaultValue: Aspect.AspectFit,
                propertyChanged: SetAspect);

        public FolderItemImageTemplate()
        {
            InitializeComponent();
        }
        public ICommand DeleteCommand
        {
            get => (ICommand)GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }


        /// <summary>
        /// Inverts the flag onto the button's visibility. True hides it and false shows it.
        /// </summary>
        private static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as FolderItemImageTemplate;
            if (control != null)
                control.buttonDelete.IsVisible = !(bool)newValue;
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// The command gets the binding context as its parameter, not the button. CanExecute is not
        /// consulted.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (this.DeleteCommand != null)
                this.DeleteCommand.Execute(this.BindingContext);

        }

        /// <summary>
        /// If the context is not a FolderItem or has no ParentView, the tap does nothing.
        /// </summary>
        private async void ImageTapped(object sender, EventArgs e)
        {
            var item = this.BindingContext as FolderItem;
            if (item != null)
                if (item.ParentView != null)
                    await item.ParentView.ViewContentFolderItem(item);


        }

        private static void SetAspect(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as FolderItemImageTemplate;
            if (control != null)
                control.imageItem.Aspect = (Aspect)newValue;
        }

        public Aspect AspectImage
        {
            get => (Aspect)GetValue(AspectImageProperty);
            set => SetValue(AspectImageProperty, value);
        }
    }
}
