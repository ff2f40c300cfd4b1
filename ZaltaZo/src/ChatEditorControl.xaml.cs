/*
 * A chat input view that colors itself to match its binding context, with bindable properties for
 * its placeholder text and plus button. When the binding context changes, it checks the context's
 * runtime type name. A GroupMessagesViewModel takes its color from the group's type through
 * TypeGroupColorConverter. A FolderCommentsViewModel uses its parent group's type, or the
 * AccentColor resource when there is no parent. Each color goes to the curve fill, the message box
 * background and the send label, and property-changed callbacks write the other properties into
 * named XAML elements.
 */
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatEditorControl : ContentView
    {
        public ChatEditorControl()
        {
            InitializeComponent();

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Types are matched by their simple Name rather than by an "is" test, so only classes
            // with exactly these names are handled; any other context leaves the current colors as
            // they were.
            if (BindingContext != null && BindingContext.GetType().Name == "GroupMessagesViewModel")
            {
                GroupMessagesViewModel vm = (GroupMessagesViewModel)BindingContext;
                if (vm != null)
                {
                    var _conv = new TypeGroupColorConverter();
                    // The converter gets only the group type id, with parameter, target type and
                    // culture all null, and its result is cast straight to Color, so it must
                    // return a Color for every id passed here.
                    pathCurve.Fill = new SolidColorBrush((Color)_conv.Convert(vm.Group.IdTypeGroupWithSubType, null, null, null));
                    boxMessage.BackgroundColor = (Color)_conv.Convert(vm.Group.IdTypeGroupWithSubType, null, null, null);
                    labelSend.TextColor = (Color)_conv.Convert(vm.Group.IdTypeGroupWithSubType, null, null, null);
                }
            }
            else if (BindingContext != null && BindingContext.GetType().Name == "FolderCommentsViewModel")
            {
                FolderCommentsViewModel vm = (FolderCommentsViewModel)BindingContext;
                if (vm != null)
                {
                    if(vm.Folder.GroupParent != null)
                    {
                        var _conv = new TypeGroupColorConverter();
                        pathCurve.Fill = new SolidColorBrush((Color)_conv.Convert(vm.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null));
                        boxMessage.BackgroundColor = (Color)_conv.Convert(vm.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                        labelSend.TextColor = (Color)_conv.Convert(vm.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                    }
                    else
                    {
                        // Folders without a parent group have no group type, so they fall back to
                        // the shared accent color from the app resources.
                        var color = ResourceHelper.FindResource<Color>("AccentColor");
                        pathCurve.Fill = new SolidColorBrush(color);
                        boxMessage.BackgroundColor =color;
                        labelSend.TextColor = color;

                    }

                }
            }

        }

        /// <summary>
        /// No property-changed callback is registered, so setting CV only stores the view for
        /// bindings to read.
        /// </summary>
        public static readonly BindableProperty CVProperty =
            BindableProperty.Create("CV", typeof(View), typeof(ChatEditorControl), null, BindingMode.OneWay, null);
        public View CV
        {
            get { return (View)GetValue(CVProperty); }
            set { SetValue(CVProperty, value); }
        }

        #region Entry PlaceHolder

        /// <summary>
        /// The default is the localized AppResources.MessageEntry string, but the callback fires
        /// only when the value changes, so this code never copies the default itself into
        /// chatTextInput.
        /// </summary>
        public static readonly BindableProperty EntryPlaceholderProperty =
        BindableProperty.Create("EntryPlaceholder", typeof(string), typeof(ChatEditorControl), AppResources.MessageEntry, BindingMode.OneWay, null, SetEntryPlaceholder);
        public string EntryPlaceholder
        {
            get { return (string)GetValue(EntryPlaceholderProperty); }
            set { SetValue(EntryPlaceholderProperty, value); }
        }

        static void SetEntryPlaceholder(BindableObject bindable, object oldValue, object newValue)
        {
            ChatEditorControl control = (ChatEditorControl)bindable;
            if (control != null)
            {
                // Setting EntryPlaceholder to null makes newValue null, and ToString then throws.
                control.chatTextInput.Placeholder = newValue.ToString();
            }
        }
        #endregion

        #region Plus Visible

        public static readonly BindableProperty IsVisiblePlusProperty =
        BindableProperty.Create("IsVisiblePlus", typeof(bool), typeof(ChatEditorControl), true, BindingMode.OneWay, null, SetVisiblePlus);
        public bool IsVisiblePlus
        {
            get { return (bool)GetValue(IsVisiblePlusProperty); }
            set { SetValue(IsVisiblePlusProperty, value); }
        }

        static void SetVisiblePlus(BindableObject bindable, object oldValue, object newValue)
        {
            ChatEditorControl control = (ChatEditorControl)bindable;
            if (control != null)
            {
                // True widens the first grid column to 40 units and shows the PelicanFonts plus
                // glyph; false shrinks it to 10 units and clears the text, leaving only a small
                // margin.
                if ((bool)newValue)
                {
                    control.gridChat.ColumnDefinitions[0].Width = new GridLength(40);
                    control.labelPlus.Text = PelicanFonts.Plus;
                }
                else
                {
                    control.gridChat.ColumnDefinitions[0].Width = new GridLength(10);
                    control.labelPlus.Text = string.Empty;
                }
            }
        }
        #endregion

    }

}
