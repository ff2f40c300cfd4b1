/*
 * A Xamarin.Forms chat input view that exposes three bindable properties and tints its parts to
 * match its binding context. When the binding context changes, the code checks the context's
 * runtime type name. For group messages or folder comments, it colors the curve path, the message
 * box and the send label with a single color. Property-changed callbacks copy the placeholder text
 * into the text input, and resize the first grid column and set the plus glyph.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatEditorBoxControl : ContentView
    {
        public static readonly BindableProperty CVProperty =
            BindableProperty.Create("CV", typeof(View), typeof(ChatEditorBoxControl), null);

        /// <summary>
        /// The default comes from the MessageEntry resource string. The callback runs only when the
        /// value changes, so this code does not push the default into the input.
        /// </summary>
        public static readonly BindableProperty EntryPlaceholderProperty =
            BindableProperty.Create("EntryPlaceholder", typeof(string), typeof(ChatEditorBoxControl), ZaltaZo.Resx.AppResources.MessageEntry, BindingMode.OneWay, null, SetEntryPlaceholder);

        /// <summary>
        /// Defaults to true, which matches the wide column layout that SetVisiblePlus applies for
        /// true.
        /// </summary>
        public static readonly BindableProperty IsVisiblePlusProperty =
            BindableProperty.Create("IsVisiblePlus", typeof(bool), typeof(ChatEditorBoxControl), true, BindingMode.OneWay, null, SetVisiblePlus);

        public ChatEditorBoxControl()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The match is on the exact type name, so a subclass with another name falls through
            // both branches and leaves the colors unchanged.
            if ((BindingContext != null && BindingContext.GetType().Name == "GroupMessagesViewModel"))
            {
                GroupMessagesViewModel vm = this.BindingContext as GroupMessagesViewModel;

                if (vm != null)
                {
                    TypeGroupColorConverter converter = new TypeGroupColorConverter();

                    // The converter gets only the group type id, with null target type, parameter
                    // and culture, and its result is cast to Color for each of the three elements.
                    pathCurve.BackgroundColor = (Color)converter.Convert(vm.Group.IdTypeGroupWithSubType, null, null, null);
                    boxMessage.BackgroundColor = (Color)converter.Convert(vm.Group.IdTypeGroupWithSubType, null, null, null);
                    labelSend.TextColor = (Color)converter.Convert(vm.Group.IdTypeGroupWithSubType, null, null, null);
                }
            }
            else if ((BindingContext != null && BindingContext.GetType().Name == "FolderCommentsViewModel"))
            {
                FolderCommentsViewModel vm = this.BindingContext as FolderCommentsViewModel;

                if (vm != null)
                {
                    // A folder with no parent group has no group type to map, so it falls back to
                    // the app's AccentColor resource.
                    if (vm.Folder.GroupParent != null)
                    {
                        TypeGroupColorConverter converter = new TypeGroupColorConverter();
                        pathCurve.BackgroundColor = (Color)converter.Convert(vm.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                        boxMessage.BackgroundColor = (Color)converter.Convert(vm.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                        labelSend.TextColor = (Color)converter.Convert(vm.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                    }
                    else
                    {
                        Color color = ResourceHelper.FindResource<Color>("AccentColor");
                        pathCurve.BackgroundColor = color;
                        boxMessage.BackgroundColor = color;
                        labelSend.TextColor = color;
                    }

                }
            }
        }

        public View CV
        {
            get { return (View)GetValue(CVProperty); }
            set { SetValue(CVProperty, value); }
        }

        public string EntryPlaceholder
        {
            get { return (string)GetValue(EntryPlaceholderProperty); }
            set { SetValue(EntryPlaceholderProperty, value); }
        }

        private static void SetEntryPlaceholder(BindableObject bindable, object oldValue, object newValue)
        {
            ChatEditorBoxControl control = (ChatEditorBoxControl)bindable;

            if (control != null)
            {
                // Each change replaces the inner input's placeholder with the new value's text.
                control.chatTextInput.Placeholder = newValue.ToString();
            }
        }

        public bool IsVisiblePlus
        {
            get { return (bool)GetValue(IsVisiblePlusProperty); }
            set { SetValue(IsVisiblePlusProperty, value); }
        }

        private static void SetVisiblePlus(BindableObject bindable, object oldValue, object newValue)
        {
            ChatEditorBoxControl control = (ChatEditorBoxControl)bindable;

            if (control != null)
            {
                // For example, true gives a 40-wide first column showing the Plus glyph, and false
                // shrinks it to 10 with empty text. That keeps a small margin instead of
                // collapsing the column.
                if ((bool)newValue)
                {
                    control.gridChat.ColumnDefinitions[0].Width = 40;
                    control.labelPlus.Text = PelicanFonts.Plus;
                }
                else
                {
                    control.gridChat.ColumnDefinitions[0].Width = 10;
                    control.labelPlus.Text = string.Empty;
                }
            }
        }
    }
}
