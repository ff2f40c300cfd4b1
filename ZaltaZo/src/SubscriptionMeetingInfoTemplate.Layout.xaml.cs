/*
 * Builds a meeting detail view in code as a one-column grid of 19 rows, running from title, name,
 * description and image down to address, topics and history. Most inputs bind IsReadOnly. The
 * heights of the history spacer row and the history label row come from IsReadOnly through
 * GridSectionIsVisibleConverter, with parameters "16" and "55".
 */
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    public partial class SubscriptionMeetingInfoTemplate : ContentView
    {
        private SubscriptionMeetingInfoTemplate root;
        private AvatarGroupControl imageCircle;

        private void InitializeComponent()
        {
            var invertedBoolConverter = new InvertedBoolConverter();
            var gridSectionIsVisibleConverter = new GridSectionIsVisibleConverter();

            root = this;
            Resources = new ResourceDictionary();
            Resources.Add("InvertedBoolConverter", invertedBoolConverter);
            Resources.Add("GridSectionIsVisibleConverter", gridSectionIsVisibleConverter);

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "BaseCardColor");

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            grid.RowDefinitions.Add(new RowDefinition { Height = 16 });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = 16 });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = 80 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 300 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 35 });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = 16 });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = 16 });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var topicsSpacerRow = new RowDefinition();
            topicsSpacerRow.SetBinding(RowDefinition.HeightProperty, new Binding("IsReadOnly", converter: gridSectionIsVisibleConverter, converterParameter: "16"));
            grid.RowDefinitions.Add(topicsSpacerRow);

            var historyRow = new RowDefinition();
            historyRow.SetBinding(RowDefinition.HeightProperty, new Binding("IsReadOnly", converter: gridSectionIsVisibleConverter, converterParameter: "55"));
            grid.RowDefinitions.Add(historyRow);

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)FindResource("TabBarControlHeight")) });

            var topSpacer = new BoxView { HeightRequest = 16 };
            topSpacer.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageColor");
            grid.Children.Add(topSpacer, 0, 0);

            var titleLabel = new ViewFieldLabelControl();
            titleLabel.SetBinding(ViewFieldLabelControl.TextFieldProperty, "TitleParent");
            titleLabel.SetDynamicResource(ViewFieldLabelControl.TextColorFieldProperty, "ColorChannel");
            titleLabel.SetValue(ViewFieldLabelControl.HorizontalTextAlignmentProperty, TextAlignment.Center);
            grid.Children.Add(titleLabel, 0, 1);

            grid.Children.Add(CreateSeparator(), 0, 2);

            var nameEntry = new ViewFieldEntryControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            nameEntry.SetValue(ViewFieldEntryControl.TitleFieldProperty, "");
            nameEntry.SetValue(ViewFieldEntryControl.PlaceholderProperty, GetTranslation("GroupName"));
            nameEntry.SetValue(ViewFieldEntryControl.KeyboardProperty, Keyboard.Default);
            nameEntry.SetValue(ViewFieldEntryControl.FieldShortProperty, true);
            nameEntry.SetBinding(ViewFieldEntryControl.IsReadOnlyProperty, "IsReadOnly");
            nameEntry.SetBinding(ViewFieldEntryControl.TextFieldProperty, "Meeting.Name");
            nameEntry.SetDynamicResource(ViewFieldEntryControl.ColorFocusedProperty, "ColorChannel");
            nameEntry.FontSizeEntry = (double)FindResource("FontSizeFieldTitle");
            grid.Children.Add(nameEntry, 0, 3);

            var descriptionEditor = new ViewFieldEditor2Control { IsVisible = true };
            descriptionEditor.SetValue(ViewFieldEditor2Control.PlaceholderProperty, GetTranslation("GroupDescription"));
            descriptionEditor.SetValue(ViewFieldEditor2Control.KeyboardProperty, Keyboard.Default);
            descriptionEditor.SetBinding(ViewFieldEditor2Control.IsReadOnlyProperty, "IsReadOnly");
            descriptionEditor.SetBinding(ViewFieldEditor2Control.TextFieldProperty, "Meeting.Description");
            descriptionEditor.SetDynamicResource(ViewFieldEditor2Control.ColorFocusedProperty, "ColorChannel");
            grid.Children.Add(descriptionEditor, 0, 4);

            imageCircle = new AvatarGroupControl
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 5, 0, 5)
            };
            imageCircle.SetBinding(Image.SourceProperty, "ImageGroup");
            imageCircle.SetValue(AvatarGroupControl.HeightGroupProperty, 290d);
            var imageTap = new TapGestureRecognizer();
            imageTap.Tapped += ViewImage;
            imageCircle.GestureRecognizers.Add(imageTap);
            grid.Children.Add(imageCircle, 0, 5);

            var imageButton = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 40,
                WidthRequest = 40,
                CornerRadius = 20,
                Text = "\uF100",
                FontFamily = "MaterialCommunityIcons",
                FontSize = 18,
                BorderWidth = 2,
                BorderColor = Color.White,
                Margin = new Thickness(0, 0, 10, 5)
            };
            imageButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorChannel");
            imageButton.Clicked += Button_Clicked;
            imageButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsReadOnly", converter: invertedBoolConverter));
            grid.Children.Add(imageButton, 0, 5);

            grid.Children.Add(CreateSeparator(), 0, 6);

            var dateField = new ViewFieldDateTimeControl();
            dateField.SetValue(ViewFieldDateTimeControl.TitleFieldProperty, GetTranslation("TaskDate"));
            dateField.SetDynamicResource(ViewFieldDateTimeControl.ColorFocusedProperty, "ColorChannel");
            dateField.SetBinding(ViewFieldDateTimeControl.DateTimeFieldProperty, "Meeting.WhenDateTime");
            dateField.SetBinding(ViewFieldDateTimeControl.IsReadOnlyProperty, "IsReadOnly");
            dateField.FontSizeEntry = (double)FindResource("FontSizeFieldTitle");
            grid.Children.Add(dateField, 0, 7);

            var alarmsField = new ViewFieldListControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            alarmsField.SetValue(ViewFieldListControl.TitleFieldProperty, GetTranslation("Alarms"));
            alarmsField.SetDynamicResource(ViewFieldListControl.ColorFocusedProperty, "ColorChannel");
            alarmsField.SetBinding(ViewFieldListControl.TextFieldProperty, "Meeting.AlarmsText");
            alarmsField.SetBinding(ViewFieldListControl.TappedCommandProperty, "TappedAlarmsCommand");
            grid.Children.Add(alarmsField, 0, 8);

            var durationField = new ViewFieldListControl();
            durationField.SetValue(ViewFieldListControl.TitleFieldProperty, GetTranslation("MeetingDuration"));
            durationField.SetDynamicResource(ViewFieldListControl.ColorFocusedProperty, "ColorChannel");
            durationField.SetBinding(ViewFieldListControl.TappedCommandProperty, "TappedDurationCommand");
            durationField.SetBinding(ViewFieldListControl.IsFocusedListProperty, "IsFocusedDuration");
            durationField.SetBinding(ViewFieldListControl.TextFieldProperty, "Meeting.DurationText");
            durationField.SetBinding(ViewFieldListControl.IsReadOnlyProperty, "IsReadOnly");
            grid.Children.Add(durationField, 0, 9);

            var stateGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            stateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var stateField = new ViewFieldListControl { HorizontalOptions = LayoutOptions.FillAndExpand };
            stateField.SetValue(ViewFieldListControl.TitleFieldProperty, GetTranslation("MeetingState"));
            stateField.SetDynamicResource(ViewFieldListControl.ColorFocusedProperty, "ColorChannel");
            stateField.SetBinding(ViewFieldListControl.TappedCommandProperty, "TappedStateCommand");
            stateField.SetBinding(ViewFieldListControl.IsFocusedListProperty, "IsFocusedState");
            stateField.SetBinding(ViewFieldListControl.TextFieldProperty, "Meeting.StateMeetingText");
            stateField.SetBinding(ViewFieldListControl.IsReadOnlyProperty, "IsReadOnly");
            stateGrid.Children.Add(stateField, 0, 0);

            var daysLeftLabel = new ViewFieldLabelControl
            {
                WidthRequest = 130,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            daysLeftLabel.SetBinding(ViewFieldLabelControl.TextFieldProperty, "Meeting.DaysLeft");
            daysLeftLabel.SetDynamicResource(ViewFieldLabelControl.TextColorFieldProperty, "ColorNotAccept");
            stateGrid.Children.Add(daysLeftLabel, 1, 0);

            grid.Children.Add(stateGrid, 0, 10);

            grid.Children.Add(CreateSeparator(), 0, 11);

            var addressField = new ViewFieldAddressControl();
            addressField.SetDynamicResource(ViewFieldAddressControl.ColorFocusedProperty, "ColorChannel");
            addressField.SetBinding(ViewFieldAddressControl.PlaceProperty, "Meeting.Place");
            addressField.SetBinding(ViewFieldAddressControl.AddressProperty, "Meeting.AddressView");
            addressField.SetBinding(ViewFieldAddressControl.AddressMapProperty, "Meeting.Address");
            addressField.SetBinding(ViewFieldAddressControl.IsReadOnlyProperty, "IsReadOnly");
            grid.Children.Add(addressField, 0, 12);

            grid.Children.Add(CreateSeparator(), 0, 13);

            var topicsField = new ViewFieldListControl();
            topicsField.SetValue(ViewFieldListControl.TitleFieldProperty, GetTranslation("TitleTopics"));
            topicsField.SetDynamicResource(ViewFieldListControl.ColorFocusedProperty, "ColorChannel");
            topicsField.SetValue(ViewFieldListControl.IsReadOnlyProperty, false);
            topicsField.SetBinding(ViewFieldListControl.TappedCommandProperty, "TappedTopicPersonalCommand");
            topicsField.SetBinding(ViewFieldListControl.TextFieldProperty, "IGroupGeneral.TopicPersonalText");
            grid.Children.Add(topicsField, 0, 14);

            var historySpacer = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 16
            };
            historySpacer.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageColor");
            grid.Children.Add(historySpacer, 0, 15);

            var historyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Padding = new Thickness(10, 10, 10, 10),
                Margin = new Thickness(0),
                MaxLines = 2,
                HeightRequest = 55
            };
            historyLabel.SetBinding(Label.TextProperty, "History");
            historyLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "BaseCardColor");
            grid.Children.Add(historyLabel, 0, 16);

            grid.Children.Add(CreateSeparator(), 0, 17);
            grid.Children.Add(CreateSeparator(), 0, 18);

            Content = grid;
        }

        private static BoxView CreateSeparator()
        {
            // Separator fills its grid row; the row height sets its thickness.
            var separator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageColor");
            return separator;
        }

        private static string GetTranslation(string key)
        {
            // Passes a null service provider, so Translate must resolve the key without one.
            return ((IMarkupExtension<string>)new Translate { Key = key }).ProvideValue(null);
        }

        /// <summary>
        /// Looks in this view's own resources first, then the application's; returns null when
        /// neither has the key, so the casts on its result throw if a resource such as
        /// "TabBarControlHeight" is absent.
        /// </summary>
        private object FindResource(string key)
        {
            // During InitializeComponent this dictionary holds only the two converters, so keys
            // like "FontSizeFieldTitle" fall through to the application.
            if (Resources.TryGetValue(key, out var value))
                return value;
            // TryGetValue leaves value null on a miss.
            Application.Current.Resources.TryGetValue(key, out value);
            return value;
        }
    }
}
