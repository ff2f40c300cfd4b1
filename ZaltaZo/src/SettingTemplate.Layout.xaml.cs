/*
 * Builds the settings screen as one scrolling stack holding a chat preview, a numeric inbox-days
 * entry, tappable rows, switches and a token entry. CreateTextRow binds a label and passes it to
 * CreateSelectableRow, which adds a tap command for the whole row and, when given a focus path, an
 * underline. CreateSwitch binds one toggle.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    public partial class SettingTemplate : ContentView
    {
        private SettingTemplate root;
        private ChatLeftTextTemplate chatExample;

        /// <summary>
        /// Builds the screen in code; every binding path resolves against the inherited
        /// BindingContext, so a renamed view-model property silently leaves its row blank.
        /// </summary>
        private void InitializeComponent()
        {
            root = this;

            //Size Font Chat
            chatExample = new ChatLeftTextTemplate();
            chatExample.SetBinding(BindingContextProperty, "Message");

            //Inbox
            Entry inboxCountDays = new Entry
            {
                Keyboard = Keyboard.Numeric
            };
            inboxCountDays.SetBinding(Entry.TextProperty, "Setting.InboxCountDaysText");

            //Token
            Entry token = new Entry();
            token.SetBinding(Entry.TextProperty, "Token");
            token.SetBinding(InputView.IsReadOnlyProperty, "IsReadOnlyToken");

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        CreateTextRow("Setting.SizeFontChatText", "TappedSizeFontChatCommand", "IsFocusedSizeFontChat"),
                        chatExample,
                        inboxCountDays,
                        CreateTextRow("Setting.DefaultPageText", "TappedDefaultPageCommand", "IsFocusedDefaultPage"),
                        CreateTextRow("Setting.PageExtraText", "TappedPageExtraCommand", "IsFocusedPageExtra"),
                        CreateTextRow("Setting.AlarmsMeetingText", "TappedAlarmsMeetingCommand", null),
                        CreateTextRow("Setting.AlarmsAppointmentText", "TappedAlarmsAppointmentCommand", null),
                        CreateTextRow("Setting.AlarmsTaskText", "TappedAlarmsTaskCommand", null),
                        CreateTextRow("Setting.AlarmsReminderText", "TappedAlarmsReminderCommand", null),
                        CreateTextRow("Setting.ReminderDateTimeDefaultText", "TappedReminderDateTimeDefaultCommand", "IsFocusedReminderDefaultDate"),
                        CreateTextRow("Sound", "TappedSoundCommand", "IsFocusedSound"),
                        CreateSwitch("Setting.SoundMessage"),
                        CreateSwitch("Setting.SendMail"),
                        CreateSwitch("Setting.SendNotifications"),
                        CreateSelectableRow(token, "TappedTokenCommand", "IsFocusedToken"),
                        CreateSwitch("Setting.UpdateLocalCalendar"),
                        CreateSwitch("Setting.DesignCurve"),
                        CreateSwitch("Setting.CompressImages")
                    }
                }
            };
        }

        private View CreateTextRow(string textPath, string commandPath, string focusedPath)
        {
            Label label = new Label();
            // Paths are mostly under Setting, such as "Setting.DefaultPageText", but "Sound" binds
            // at the top level of the context.
            label.SetBinding(Label.TextProperty, textPath);

            // The token entry goes through CreateSelectableRow directly, so it shares this row
            // shape.
            return CreateSelectableRow(label, commandPath, focusedPath);
        }

        private View CreateSelectableRow(View content, string commandPath, string focusedPath)
        {
            // Row 0 sizes to the content; the second row is fixed at 2 units for the underline.
            Grid row = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 2 }
                }
            };
            row.Children.Add(content, 0, 0);

            // Rows without a focus path get no underline, and the grid's fixed 2-unit row stays
            // empty.
            if (focusedPath != null)
            {
                BoxView focusLine = new BoxView
                {
                    Color = Color.Gray
                };
                // The underline shows only while the bound focus flag is true.
                focusLine.SetBinding(VisualElement.IsVisibleProperty, focusedPath);
                row.Children.Add(focusLine, 0, 1);
            }

            TapGestureRecognizer tap = new TapGestureRecognizer();
            // The whole row, not just the content, triggers the command.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            row.GestureRecognizers.Add(tap);

            return row;
        }

        private View CreateSwitch(string path)
        {
            Switch toggle = new Switch();
            toggle.SetBinding(Switch.IsToggledProperty, path);

            return toggle;
        }
    }
}
