/*
 * Builds the search options panel in code as a one-column grid. Its rows hold item-type radio
 * buttons, a period with from and to dates, created-by and assigned-to contact fields, and a
 * topics list shown only when IsFolder is false. InitializeComponent places controls made by the
 * Create helpers, each of which returns one configured control. Captions come from GetText and
 * colors from dynamic resource keys. Values bind by path to the inherited BindingContext, except
 * the contact taps, which go through root.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    public partial class SearchOptionsTemplate : ContentView
    {
        /// <summary>
        /// Holds this view so a binding can name it as its source and read its BindingContext.
        /// </summary>
        private SearchOptionsTemplate root;
        /// <summary>
        /// References to the two contact fields, kept after InitializeComponent builds them.
        /// </summary>
        private ContactListFieldTemplate createdBy;
        private ContactListFieldTemplate profileAssinedTo;

        #region Layout

        /// <summary>
        /// Builds the layout in code. Rows are placed by index, so each child's row must match the
        /// rowHeights array: separators sit in the 16-unit rows (10, 14, 16, 18), row 20 uses
        /// TabBarControlHeight and row 21 takes the remaining space. root is assigned first because
        /// CreateContactField binds to it.
        /// </summary>
        private void InitializeComponent()
        {
            root = this;

            var invertedBoolConverter = new InvertedBoolConverter();
            Resources = new ResourceDictionary();
            Resources.Add("InvertedBoolConverter", invertedBoolConverter);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            GridLength[] rowHeights =
            {
                new GridLength(2),
                GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto,
                GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto,
                new GridLength(16),
                GridLength.Auto, GridLength.Auto, GridLength.Auto,
                new GridLength(16),
                GridLength.Auto,
                new GridLength(16),
                GridLength.Auto,
                new GridLength(16),
                GridLength.Auto,
                new GridLength((double)Application.Current.Resources["TabBarControlHeight"]),
                GridLength.Star
            };
            foreach (var height in rowHeights)
                grid.RowDefinitions.Add(new RowDefinition { Height = height });

            // Item type selection
            var all = CreateRadioButton("BaseTextColor", "IsAll");
            all.SetValue(ViewFieldRadioButtonControl.TitleFieldProperty, GetText("SearchAll"));
            grid.Children.Add(all, 0, 1);

            var group = CreateRadioButton("ColorGroup", "IsGroup");
            group.SetBinding(ViewFieldRadioButtonControl.TitleFieldProperty, new Binding("GroupText"));
            grid.Children.Add(group, 0, 2);

            var contact = CreateRadioButton("ColorGroupDialog2", "IsContact");
            contact.SetValue(ViewFieldRadioButtonControl.TitleFieldProperty, GetText("ContactAPerson"));
            grid.Children.Add(contact, 0, 3);

            var meeting = CreateRadioButton("ColorMeeting", "IsMeeting");
            meeting.SetValue(ViewFieldRadioButtonControl.TitleFieldProperty, GetText("Meeting"));
            grid.Children.Add(meeting, 0, 4);

            var appointment = CreateRadioButton("ColorTaskAppointment", "IsAppointment");
            appointment.SetValue(ViewFieldRadioButtonControl.TitleFieldProperty, GetText("TaskAppointmentTitle"));
            grid.Children.Add(appointment, 0, 5);

            var task = CreateRadioButton("ColorTask", "IsTask");
            task.SetValue(ViewFieldRadioButtonControl.TitleFieldProperty, GetText("Task"));
            grid.Children.Add(task, 0, 6);

            var reminder = CreateRadioButton("ColorTaskReminder", "IsReminder");
            reminder.SetValue(ViewFieldRadioButtonControl.TitleFieldProperty, GetText("TaskReminderTitle"));
            grid.Children.Add(reminder, 0, 7);

            var publication = CreateRadioButton("AccentColor", "IsPublication");
            publication.SetValue(ViewFieldRadioButtonControl.TitleFieldProperty, GetText("Publication"));
            publication.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPublicationVisible"));
            grid.Children.Add(publication, 0, 8);

            var profile = CreateRadioButton("ColorProfile", "IsProfile");
            profile.SetValue(ViewFieldRadioButtonControl.TitleFieldProperty, GetText("Profile"));
            profile.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsProfileVisible"));
            grid.Children.Add(profile, 0, 9);

            grid.Children.Add(CreateSeparator(), 0, 10);

            // Period
            var periodLabel = new Label
            {
                Margin = new Thickness(10, 0, 10, 0),
                Text = GetText("SearchPeriod"),
                FontSize = 20
            };
            grid.Children.Add(periodLabel, 0, 11);

            var dateStart = CreateDateField(GetText("SearchFrom"), "DateStartTxt");
            grid.Children.Add(dateStart, 0, 12);

            var dateEnd = CreateDateField(GetText("SearchTo"), "DateEndTxt");
            grid.Children.Add(dateEnd, 0, 13);

            grid.Children.Add(CreateSeparator(), 0, 14);

            // Created by
            createdBy = CreateContactField(GetText("ContactCreatedBy"), "1");
            grid.Children.Add(createdBy, 0, 15);

            grid.Children.Add(CreateSeparator(), 0, 16);

            // Assigned to
            profileAssinedTo = CreateContactField(GetText("SearchPerson"), "2");
            grid.Children.Add(profileAssinedTo, 0, 17);

            var topicsSeparator = CreateSeparator();
            topicsSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFolder", converter: invertedBoolConverter));
            grid.Children.Add(topicsSeparator, 0, 18);

            // Topics
            var topics = new ViewFieldListControl();
            topics.SetValue(ViewFieldListControl.TitleFieldProperty, GetText("TitleTopics"));
            topics.SetDynamicResource(ViewFieldListControl.ColorFocusedProperty, "AccentColor");
            topics.SetValue(ViewFieldListControl.IsReadOnlyProperty, false);
            topics.SetBinding(ViewFieldListControl.TappedCommandProperty, new Binding("TappedTopicPersonalCommand"));
            topics.SetBinding(ViewFieldListControl.TextFieldProperty, new Binding("TopicPersonalText"));
            topics.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFolder", converter: invertedBoolConverter));
            grid.Children.Add(topics, 0, 19);

            grid.Children.Add(CreateSeparator(), 0, 20);
            grid.Children.Add(CreateSeparator(), 0, 21);

            Content = grid;
        }

        private static string GetText(string key)
        {
            // Resolves a translation key through the Translate extension with no service provider,
            // so Translate has to work without one.
            return ((IMarkupExtension<string>)new Translate { Key = key }).ProvideValue(null);
        }

        private static ViewFieldRadioButtonControl CreateRadioButton(string textColorKey, string isCheckedPath)
        {
            var radioButton = new ViewFieldRadioButtonControl
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Dynamic resources follow theme changes at runtime, where a plain SetValue would not.
            radioButton.SetDynamicResource(ViewFieldRadioButtonControl.BackgroundColorRBProperty, "BaseCardColor");
            // textColorKey is a resource key, such as "ColorMeeting", that gives each item type
            // its own text color.
            radioButton.SetDynamicResource(ViewFieldRadioButtonControl.TextColorRBProperty, textColorKey);
            // Each button binds its own flag, so keeping only one checked is left to the bound
            // context.
            radioButton.SetBinding(ViewFieldRadioButtonControl.IsCheckedProperty, new Binding(isCheckedPath));
            return radioButton;
        }

        private static ViewFieldDateControl CreateDateField(string title, string textPath)
        {
            var dateField = new ViewFieldDateControl
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            dateField.SetValue(ViewFieldDateControl.TitleFieldProperty, title);
            dateField.SetDynamicResource(ViewFieldDateControl.ColorFocusedProperty, "AccentColor");
            // textPath names the bound text, "DateStartTxt" or "DateEndTxt".
            dateField.SetBinding(ViewFieldDateControl.TextFieldProperty, new Binding(textPath));
            return dateField;
        }

        private ContactListFieldTemplate CreateContactField(string text, string commandParameter)
        {
            var contactField = new ContactListFieldTemplate
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contactField.SetValue(ContactListFieldTemplate.TextFieldProperty, text);
            contactField.SetValue(ContactListFieldTemplate.IsReadOnlyProperty, false);

            var tap = new TapGestureRecognizer { CommandParameter = commandParameter };
            // Binds through root's BindingContext so both contact fields share one command. The
            // parameter tells the fields apart: "1" for created by, "2" for assigned to.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenProfileAssignedPageCommand", source: root));
            contactField.GestureRecognizers.Add(tap);
            return contactField;
        }

        private static BoxView CreateSeparator()
        {
            var boxView = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The separator fills its row, so the row height decides how thick it is: 16 units in
            // the separator rows, or the tab bar height in row 20.
            boxView.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageColor");
            return boxView;
        }

        #endregion
    }
}
