/*
 * Builds the repetition section in code: a tappable repeat-type label with an underline, then a
 * column of checkbox rows, all bound by path to RepetitionViewModel members on the binding
 * context.
 */
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ZaltaZo
{
    public partial class RepetitionPage : ContentPage
    {
        private View CreateRepetitionLayout()
        {
            var typeRepeatLabel = new Label();
            typeRepeatLabel.SetBinding(Label.TextProperty, nameof(RepetitionViewModel.TypeRepeatText), BindingMode.TwoWay);

            var typeRepeatUnderline = new BoxView { HeightRequest = 1 };
            // The underline shows only while the view model reports the repeat type as focused.
            typeRepeatUnderline.SetBinding(VisualElement.IsVisibleProperty, nameof(RepetitionViewModel.IsFocusedTypeRepeat), BindingMode.TwoWay);

            var typeRepeatTap = new TapGestureRecognizer();
            typeRepeatTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(RepetitionViewModel.TappedTypeRepeatCommand));

            var typeRepeatLayout = new StackLayout { Children = { typeRepeatLabel, typeRepeatUnderline } };
            // The tap recognizer sits on the stack, so tapping the label or the underline runs the
            // command.
            typeRepeatLayout.GestureRecognizers.Add(typeRepeatTap);

            var layout = new StackLayout { Children = { typeRepeatLayout } };
            for (int day = 0; day < 6; day++)
            {
                // Indexed path, e.g. day 2 gives DaysList[2]; the loop binds items 0 to 5.
                string path = $"DaysList[{day}]";

                var dayCheck = new CheckBox();
                dayCheck.SetBinding(CheckBox.IsCheckedProperty, path + ".IsChecked", BindingMode.TwoWay);

                var dayLabel = new Label { VerticalOptions = LayoutOptions.Center };
                dayLabel.SetBinding(Label.TextProperty, path + ".Title");

                var dayRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { dayCheck, dayLabel }
                };
                dayRow.SetBinding(Element.ClassIdProperty, path + ".IsSelected");
                // Every row hides unless IsWeek is true.
                dayRow.SetBinding(VisualElement.IsVisibleProperty, nameof(RepetitionViewModel.IsWeek));

                layout.Children.Add(dayRow);
            }

            return layout;
        }
    }
}
