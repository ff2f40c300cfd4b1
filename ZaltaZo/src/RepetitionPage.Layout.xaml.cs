/*
 * Builds RepetitionPage's view tree in code. A two-row root grid holds a scroll view over both
 * rows, and the curved bar background and accept/cancel buttons sit in the bottom row. Every
 * control binds by path to the page's binding context. The small helpers below look up resources,
 * translate text, and create and position the repeated pieces.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace ZaltaZo
{
    public partial class RepetitionPage : ContentPage
    {
        /// <summary>
        /// Builds the layout in code: the scroll view spans both root rows so content scrolls under
        /// the button bar, and content grid rows 1 to 15 must match the Place calls below.
        /// </summary>
        private void InitializeComponent()
        {
            Shell.SetPresentationMode(this, PresentationMode.ModalAnimated);
            SetValue(iOSPage.UseSafeAreaProperty, true);
            SetDynamicResource(BackgroundColorProperty, "BasePageColor");

            var root = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            root.SetDynamicResource(BackgroundColorProperty, "BasePageColor");
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)StaticResource("TabBarControlHeight")) });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var scrollView = new ScrollView
            {
                BackgroundColor = (Color)StaticResource("BasePageColor"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            Grid.SetRow(scrollView, 0);
            Grid.SetColumn(scrollView, 0);
            Grid.SetRowSpan(scrollView, 2);

            var content = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });
            for (int i = 0; i < 12; i++)
            {
                content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)StaticResource("TabBarControlHeight")) });

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = Translated("TaskRepeat"),
                FontSize = 20,
                Margin = new Thickness(0, 20, 0, 20)
            };
            Place(content, titleLabel, 0, 1, 2);

            for (int i = 0; i < 6; i++)
            {
                Place(content, RadioButton($"RepeatList[{i}]"), 0, 2 + i, 2);
            }

            var everyList = new ViewFieldListControl();
            everyList.SetValue(ViewFieldListControl.TitleFieldProperty, Translated("RepeatEvery"));
            everyList.SetDynamicResource(ViewFieldListControl.ColorFocusedProperty, "AccentColor");
            everyList.SetBinding(IsVisibleProperty, "RepeatList[5].IsChecked", BindingMode.TwoWay);
            everyList.SetBinding(ViewFieldListControl.TappedCommandProperty, "TappedEveryCommand");
            everyList.SetBinding(ViewFieldListControl.IsFocusedListProperty, "IsFocusedEvery");
            everyList.SetBinding(ViewFieldListControl.TextFieldProperty, "EveryText");
            Place(content, everyList, 0, 8);

            var typeRepeatList = new ViewFieldListControl();
            typeRepeatList.SetValue(ViewFieldListControl.TitleFieldProperty, "");
            typeRepeatList.SetDynamicResource(ViewFieldListControl.ColorFocusedProperty, "AccentColor");
            typeRepeatList.SetBinding(IsVisibleProperty, "RepeatList[5].IsChecked", BindingMode.TwoWay);
            typeRepeatList.SetBinding(ViewFieldListControl.TappedCommandProperty, "TappedTypeRepeatCommand");
            typeRepeatList.SetBinding(ViewFieldListControl.IsFocusedListProperty, "IsFocusedTypeRepeat");
            typeRepeatList.SetBinding(ViewFieldListControl.TextFieldProperty, "TypeRepeatText");
            Place(content, typeRepeatList, 1, 8);

            for (int i = 0; i < 7; i++)
            {
                var dayButton = RadioButton($"DaysList[{i}]");
                dayButton.SetBinding(IsVisibleProperty, "IsWeek");
                if (i < 4)
                {
                    Place(content, dayButton, 0, 9 + i);
                }
                else
                {
                    Place(content, dayButton, 1, 9 + i - 4);
                }
            }

            Place(content, Separator(), 0, 13, 2);

            var untilField = new ViewFieldDateTimeControl();
            untilField.SetBinding(ViewFieldDateTimeControl.DateTimeFieldProperty, "DeadlineDT");
            untilField.SetValue(ViewFieldDateTimeControl.TitleFieldProperty, Translated("RepeatUntil"));
            untilField.SetBinding(IsVisibleProperty, "IsNotNever");
            Place(content, untilField, 0, 14, 2);

            Place(content, Separator(), 0, 15, 2);

            scrollView.Content = content;
            root.Children.Add(scrollView);

            var pathControl = new PathControl();
            Grid.SetRow(pathControl, 1);
            Grid.SetColumn(pathControl, 0);
            pathControl.SetBinding(IsVisibleProperty, "IsEnabled");
            root.Children.Add(pathControl);

            var buttons = new ButtonsBeforeNextControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumn(buttons, 0);
            Grid.SetRow(buttons, 1);
            buttons.SetValue(ButtonsBeforeNextControl.NextButtonProperty, Translated("ButtonAccept"));
            buttons.SetValue(ButtonsBeforeNextControl.BeforeButtonProperty, Translated("ButtonCancel"));
            buttons.SetValue(ButtonsBeforeNextControl.MarginGridProperty, new Thickness(0, 5, 0, 10));
            buttons.SetDynamicResource(BackgroundColorProperty, "TabBarBackgroundColor");
            buttons.SetBinding(ButtonsBeforeNextControl.NextIsVisibleProperty, "IsEnabled");
            buttons.SetBinding(ButtonsBeforeNextControl.BeforeIsVisibleProperty, "IsEnabled");
            buttons.SetBinding(ButtonsBeforeNextControl.NextCommandProperty, "NextCommand");
            buttons.SetBinding(ButtonsBeforeNextControl.BeforeCommandProperty, "BeforeCommand");
            root.Children.Add(buttons);

            Content = root;
        }

        private object StaticResource(string key)
        {
            // Page-level resources win over application-wide ones; if neither holds the key, the
            // application dictionary indexer throws rather than returning null.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static string Translated(string key)
        {
            // Reuses the Translate markup extension outside XAML, so no service provider is
            // passed.
            return ((IMarkupExtension<string>)new Translate { Key = key }).ProvideValue(null);
        }

        /// <summary>
        /// Example: the day button with i = 5 is placed in column 1, row 9 + 5 - 4 = 10. It sits
        /// beside day 1 (column 0, row 10), so days 0–3 fill column 0 and days 4–6 fill column 1.
        /// </summary>
        private static void Place(Grid grid, View view, int column, int row, int columnSpan = 1)
        {
            Grid.SetColumn(view, column);
            Grid.SetRow(view, row);
            // A span of 1 is the default, so it is only set when wider.
            if (columnSpan > 1)
                Grid.SetColumnSpan(view, columnSpan);
            grid.Children.Add(view);
        }

        /// <summary>
        /// The item is a path to one element of a list on the binding context, such as
        /// "DaysList[3]". Each property binds to a member of that element, and only IsChecked is
        /// two-way, so a tap writes back to the element.
        /// </summary>
        private static ViewFieldRadioButtonControl RadioButton(string item)
        {
            var radioButton = new ViewFieldRadioButtonControl
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            radioButton.SetBinding(ViewFieldRadioButtonControl.TitleFieldProperty, item + ".Title");
            radioButton.SetBinding(ViewFieldRadioButtonControl.IsCheckedProperty, item + ".IsChecked", BindingMode.TwoWay);
            radioButton.SetBinding(ViewFieldRadioButtonControl.IsSelectedProperty, item + ".IsSelected");
            return radioButton;
        }

        /// <summary>
        /// Fills its row in the page background colour. Each call creates a new BoxView because a
        /// view can have only one parent.
        /// </summary>
        private static BoxView Separator()
        {
            var separator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetDynamicResource(BackgroundColorProperty, "BasePageColor");
            return separator;
        }
    }
}
