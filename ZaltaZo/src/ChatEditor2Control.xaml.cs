/*
 * Shows a chat input whose curve, message box and send label share one accent colour taken from
 * the bound view model. A group messages model supplies the colour through TypeGroupColorConverter
 * from its group's type id. A folder comments model uses its parent group's type id, or the
 * AccentColor resource when it has no parent group. Two bindable properties, placeholder text and
 * the plus button, push their values straight into named XAML elements.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatEditor2Control : ContentView
    {
        public ChatEditor2Control()
        {
            // Creates the named elements (pathCurve, boxMessage, labelSend, chatTextInput,
            // gridChat, labelPlus) that the handlers below write to.
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Only the short type name is compared, so a subclass of either view model, or any
            // other context, leaves the current colours unchanged.
            if (BindingContext != null && BindingContext.GetType().Name == "GroupMessagesViewModel")
            {
                var groupMessage = (GroupMessagesViewModel)BindingContext;

                if (groupMessage != null)
                {
                    var converter = new TypeGroupColorConverter();

                    // Each of these three calls casts the converter's result to Color, so the
                    // converter must return a Color for this type id or the cast throws.
                    pathCurve.Fill = new SolidColorBrush((Color)converter.Convert(groupMessage.Group.IdTypeGroupWithSubType, null, null, null));
                    boxMessage.BackgroundColor = (Color)converter.Convert(groupMessage.Group.IdTypeGroupWithSubType, null, null, null);
                    labelSend.TextColor = (Color)converter.Convert(groupMessage.Group.IdTypeGroupWithSubType, null, null, null);
                }
            }
            else if (BindingContext != null && BindingContext.GetType().Name == "FolderCommentsViewModel")
            {
                var folderComment = (FolderCommentsViewModel)BindingContext;

                if (folderComment != null)
                {
                    if (folderComment.Folder.GroupParent != null)
                    {
                        var converter = new TypeGroupColorConverter();

                        pathCurve.Fill = new SolidColorBrush((Color)converter.Convert(folderComment.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null));
                        boxMessage.BackgroundColor = (Color)converter.Convert(folderComment.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                        labelSend.TextColor = (Color)converter.Convert(folderComment.Folder.GroupParent.IdTypeGroupWithSubType, null, null, null);
                    }
                    else
                    {
                        // With no parent group to take a colour from, the app-wide AccentColor
                        // resource is used for all three elements.
                        var color = ResourceHelper.FindResource<Color>("AccentColor");
                        pathCurve.Fill = new SolidColorBrush(color);
                        boxMessage.BackgroundColor = color;
                        labelSend.TextColor = color;
                    }
                }
            }
        }

        /// <summary>
        /// Xamarin.Forms does not run the changed callback for the default value, so chatTextInput
        /// keeps its XAML placeholder until a different value is set.
        /// </summary>
        public static readonly BindableProperty EntryPlaceholderProperty = BindableProperty.Create(nameof(EntryPlaceholder), typeof(string), typeof(ChatEditor2Control), defaultValue: AppResources.MessageEntry, propertyChanged: SetEntryPlaceholder, defaultBindingMode: BindingMode.TwoWay);

        public string EntryPlaceholder
        {
            get { return (string)GetValue(EntryPlaceholderProperty); }
            set
            {
                SetValue(EntryPlaceholderProperty, value);
            }
        }

        static void SetEntryPlaceholder(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((ChatEditor2Control)bindable);

            if (control != null)
                control.chatTextInput.Placeholder = newValue.ToString();
        }

        /// <summary>
        /// Because the callback does not fire for the default of true, the grid keeps its XAML
        /// layout until the value changes.
        /// </summary>
        public static readonly BindableProperty IsVisiblePlusProperty = BindableProperty.Create(nameof(IsVisiblePlus), typeof(bool), typeof(ChatEditor2Control), defaultValue: true, propertyChanged: SetVisiblePlus, defaultBindingMode: BindingMode.TwoWay);

        public bool IsVisiblePlus
        {
            get { return (bool)GetValue(IsVisiblePlusProperty); }
            set
            {
                SetValue(IsVisiblePlusProperty, value);
            }
        }

        static void SetVisiblePlus(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((ChatEditor2Control)bindable);

            if (control != null)
            {
                // True widens the first column to 40 and shows the plus glyph; false narrows it to
                // 10 and clears the text, leaving a small margin instead of collapsing the column.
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
    }
}
