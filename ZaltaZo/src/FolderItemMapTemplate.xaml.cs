/*
 * Renders one folder item in a Xamarin.Forms view with a bindable delete command and a read-only
 * flag. Changing IsReadOnly reaches the instance through a static property-changed callback and
 * hides or shows the delete button. A button click runs the delete command on the bound item.
 * Tapping the text asks the item's parent view for a pair of values and hands them to
 * MessageActionsViewModel.LocationAttachmentAsync, with arguments that depend on read-only mode.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using SkiaSharp;
using IOPath = System.IO.Path;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderItemMapTemplate : ContentView
    {
		/// <summary>
		///     <para>Identifies the <see cref="DeleteCommand"/> bindable property.</para>
		/// </summary>
		/// <value>The identifier for the <see cref="DeleteCommand"/> bindable property.</value>
		/// <altmember cref="DeleteCommand"/>
		public static readonly BindableProperty DeleteCommandProperty
			= BindableProperty.Create(
				nameof(DeleteCommand),
				typeof(ICommand),
				typeof(FolderItemMapTemplate),
				default(ICommand),
				BindingMode.OneWay);

        /// <summary>
        /// The callback runs only when the value changes, so a view left at the default false keeps
        /// the delete button visibility set in the XAML.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty
            = BindableProperty.Create(
                nameof(IsReadOnly),
                typeof(bool),
                typeof(FolderItemMapTemplate),
                default(bool),
                BindingMode.OneWay,
                propertyChanged: SetIsReadOnly);

        public FolderItemMapTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     <para>Gets or sets the <see cref="ICommand" /> to be executed when
        ///         the user selects this option.</para>
        /// </summary>
        /// <value>The <see cref="ICommand" /> to be executed when the user selects this option.</value>
        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        /// <summary>
        /// The as cast with ?. ignores bindables of any other type; newValue is unboxed straight to
        /// bool because the property is declared as bool.
        /// </summary>
        static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            ( bindable as FolderItemMapTemplate )?.SetIsReadOnly((bool)newValue);
        }

        void SetIsReadOnly(bool readonlyValue)
        {
            this.buttonDelete.IsVisible = !readonlyValue;
        }

		public bool IsReadOnly
		{
			get => (bool)GetValue(IsReadOnlyProperty);
			set => SetValue(IsReadOnlyProperty, value);
		}

		void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // The command receives the BindingContext, meaning the folder item, rather than the
            // sender; with no command bound the click does nothing.
            if (this.DeleteCommand != null)
                this.DeleteCommand.Execute(this.BindingContext);
        }

        private async void TextTapped(System.Object sender, System.EventArgs e)
        {
            // The tap is ignored unless the context is a FolderItem whose ParentView is set.
            if (this.BindingContext is FolderItem folderItem && folderItem.ParentView != null)
            {
                // Read-only mode passes false to GetListScroll and an empty string; editable mode
                // passes true, false as the read-only argument, and the item's OrderItem as text.
                if (this.IsReadOnly)
                {
                    var listStrPath = folderItem.ParentView.GetListScroll(folderItem, false);

                    await MessageActionsViewModel.LocationAttachmentAsync(folderItem.ParentView, listStrPath.Item1, listStrPath.Item2, this.IsReadOnly, String.Empty);
                }
                else
                {
                    var listStrPath = folderItem.ParentView.GetListScroll(folderItem, true);
                    await MessageActionsViewModel.LocationAttachmentAsync(folderItem.ParentView, listStrPath.Item1, listStrPath.Item2, false, folderItem.OrderItem.ToString());
                }
            }
        }
    }
}
