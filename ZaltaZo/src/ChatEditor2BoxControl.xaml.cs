/*
 * A chat input control that tints its curve, message box and send label by the group type of its
 * binding context, and exposes two bindable properties that push their values into named XAML
 * children. When the context is a group-messages or folder-comments view model,
 * TypeGroupColorConverter maps the group type id to a color. A folder with no parent group uses
 * the AccentColor resource instead. Property-changed callbacks run only when a value changes, so
 * the defaults themselves are never pushed into the children.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatEditor2BoxControl : ContentView
    {
        /// <summary>
        /// The default placeholder is the localized MessageEntry string, and SetEntryPlaceholder
        /// copies later changes into chatTextInput.
        /// </summary>
        public static readonly BindableProperty EntryPlaceholderProperty = BindableProperty.Create(
            "EntryPlaceholder",
            typeof(string),
            typeof(ChatEditor2BoxControl),
            ZaltaZo.Resx.AppResources.MessageEntry,
            BindingMode.TwoWay,
            propertyChanged: SetEntryPlaceholder);
        public static readonly BindableProperty IsVisiblePlusProperty = BindableProperty.Create(
            "IsVisiblePlus",
            typeof(bool),
            typeof(ChatEditor2BoxControl),
            true,
            BindingMode.TwoWay,
            propertyChanged: SetVisiblePlus);

        public ChatEditor2BoxControl()
        {
            // Creates the named children that the color logic and both property callbacks write
            // to.
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The context is matched by simple type name. Any other type, or null, leaves the
            // current colors untouched.
            if (BindingContext != null && BindingContext.GetType().Name == "GroupMessagesViewModel")
            {
                var vm = ((GroupMessagesViewModel)BindingContext);
                if (vm != null)
                {
                    var converter = new TypeGroupColorConverter();

                    // Only the value argument is passed to the converter. The same resulting color
                    // goes to all three elements.
                    pathCurve.BackgroundColor = (Color)converter.Convert(vm.Group.IdTypeGroupWithSubType, null, null, null);
                    boxMessage.BackgroundColor = (Color)converter.Convert(vm.Group.IdTypeGroupWithSubType, null, null, null);
                    labelSend.TextColor = (Color)converter.Convert(vm.Group.IdTypeGroupWithSubType, null, null, null);
                }
            }
            else if (BindingContext != null && BindingContext.GetType().Name == "FolderCommentsViewModel")
            {
                var vm = ((FolderCommentsViewModel)BindingContext);
                if (vm != null)
                {
                    TypeGroupColorConverter converter;
                    // A folder without a parent group has no type id to convert, so the theme
                    // accent color is used.
                    if(vm.Folder.GroupParent != null)
                    {
                        converter = new TypeGroupColorConverter();
                        pathCurve.BackgroundColor = (Color)converter.Convert(vm.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                        boxMessage.BackgroundColor = (Color)converter.Convert(vm.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                        labelSend.TextColor = (Color)converter.Convert(vm.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                    }
                    else
                    {
                        var accentColor = ResourceHelper.FindResource<Color>("AccentColor");
                        pathCurve.BackgroundColor = accentColor;
                        boxMessage.BackgroundColor = accentColor;
                        labelSend.TextColor = accentColor;
                    }

                }
            }
        }

        public string EntryPlaceholder
        {
            get { return (string)GetValue(EntryPlaceholderProperty); }
            set { SetValue(EntryPlaceholderProperty, value); }
        }

        static void SetEntryPlaceholder(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ChatEditor2BoxControl)bindable;

            if (control != null)
            {
                // A null new value clears the placeholder rather than throwing.
                control.chatTextInput.Placeholder = newValue?.ToString();
            }
        }

        public bool IsVisiblePlus
        {
            get { return (bool)GetValue(IsVisiblePlusProperty); }
            set { SetValue(IsVisiblePlusProperty, value); }
        }

        static void SetVisiblePlus(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ChatEditor2BoxControl)bindable;

            if (control != null)
            {
                // True widens the first column to 40 and shows the plus glyph. False shrinks it to
                // 10 and clears the text, which keeps a small margin instead of collapsing the
                // column.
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
