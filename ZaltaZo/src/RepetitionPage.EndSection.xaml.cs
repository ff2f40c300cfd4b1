/*
 * Builds in code the closing block of the repetition page: a Sunday row, a separator, a deadline
 * date picker and a row with back and next buttons. Each control gets its values and commands from
 * bindings on the inherited binding context, so this method keeps no state of its own.
 */
using Xamarin.Forms;

namespace ZaltaZo
{
    public partial class RepetitionPage : ContentPage
    {
		private View CreateRepetitionEndSection()
        {
			var sundayTitle = new Label();
			// The path reads the seventh item of DaysList, so that list needs at least seven
			// entries.
			sundayTitle.SetBinding(Label.TextProperty, "DaysList[6].Title", BindingMode.TwoWay);

			var sundaySelection = new Label();
			sundaySelection.SetBinding(Label.TextProperty, "DaysList[6].IsSelected", BindingMode.TwoWay);

			var sundayCheckBox = new CheckBox();
			sundayCheckBox.SetBinding(CheckBox.IsCheckedProperty, "DaysList[6].IsChecked", BindingMode.TwoWay);

			var sundayRow = new StackLayout
            {
				Orientation = StackOrientation.Horizontal,
				Children = { sundayTitle, sundaySelection, sundayCheckBox }
			};
			// The row and the separator share the IsWeek binding, so they show and hide together.
			sundayRow.SetBinding(VisualElement.IsVisibleProperty, "IsWeek", BindingMode.TwoWay);

			var weekSeparator = new BoxView { HeightRequest = 1 };
			weekSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsWeek", BindingMode.TwoWay);

			var deadlinePicker = new DatePicker();
			deadlinePicker.SetBinding(DatePicker.DateProperty, "DeadlineDT", BindingMode.TwoWay);
			// The date stays bound at all times, but the picker can only be edited while
			// IsNotNever is true.
			deadlinePicker.SetBinding(VisualElement.IsEnabledProperty, "IsNotNever", BindingMode.TwoWay);

			var nextButton = new Button();
			var beforeButton = new Button();

			var navigationRow = new StackLayout
            {
				Orientation = StackOrientation.Horizontal,
				Children = { beforeButton, nextButton }
			};
			// IsEnabled is bound on the row and on each button, so both buttons turn off together.
			navigationRow.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
			nextButton.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
			beforeButton.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
			nextButton.SetBinding(Button.CommandProperty, "NextCommand");
			beforeButton.SetBinding(Button.CommandProperty, "BeforeCommand");

			// The order of the children sets the vertical order on screen, from top to bottom.
			return new StackLayout
            {
				Children = { sundayRow, weekSeparator, deadlinePicker, navigationRow }
			};
		}
	}
}
