/*
 * A labelled yes/no field whose checked state is held in the two-way IsChecked bindable property
 * and mirrored into a switch and a Yes/No text entry. Taps on the control and toggles of the
 * switch both write IsChecked; its change callback then updates both child views and runs
 * CheckedChangedCommand with the current BindingContext. IsReadOnly hides the switch and makes
 * both input handlers ignore input. The title text, title colour and box margins are pushed into
 * the XAML children by their own change callbacks.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewFieldSwitchControl : ContentView
	{
		public static readonly BindableProperty TitleFieldProperty = BindableProperty.Create(
			nameof(TitleField),
			typeof(string),
			typeof(ViewFieldSwitchControl),
			"Title: ",
			BindingMode.OneWay,
			propertyChanged: SetTitleField);
		/// <summary>
		/// Two-way, so user input from the tap or the switch flows back to the bound source.
		/// </summary>
		public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
			nameof(IsChecked),
			typeof(bool),
			typeof(ViewFieldSwitchControl),
			false,
			BindingMode.TwoWay,
			propertyChanged: SetBoolField);
		public static readonly BindableProperty ColorUnfocusedProperty = BindableProperty.Create(
			nameof(ColorUnfocused),
			typeof(Color),
			typeof(ViewFieldSwitchControl),
			ResourceHelper.FindResource<Color>("Gray10"),
			BindingMode.OneWay);
		public static readonly BindableProperty ColorFocusedProperty = BindableProperty.Create(
			nameof(ColorFocused),
			typeof(Color),
			typeof(ViewFieldSwitchControl),
			ResourceHelper.FindResource<Color>("AccentColor"),
			BindingMode.OneWay,
			propertyChanged: SetColorFocused);
		public static readonly BindableProperty FieldShortProperty = BindableProperty.Create(
			nameof(FieldShort),
			typeof(bool),
			typeof(ViewFieldSwitchControl),
			false,
			BindingMode.OneWay,
			propertyChanged: SetFieldShort);
		public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(
			nameof(IsReadOnly),
			typeof(bool),
			typeof(ViewFieldSwitchControl),
			false,
			BindingMode.OneWay,
			propertyChanged: SetIsReadOnly);
		public static readonly BindableProperty CheckedChangedCommandProperty =
			BindableProperty.Create(
				nameof(CheckedChangedCommand),
				typeof(ICommand),
				typeof(RadioButtonControl),
				default(ICommand),
				BindingMode.OneWay);
		public ViewFieldSwitchControl()
		{
			InitializeComponent();
			// Bindable property callbacks do not run for default values, so the initial unchecked
			// state's "No" text is set here by hand.
			entryField.Text = Resx.AppResources.No;
		}

		static void SetTitleField(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as ViewFieldSwitchControl;
			if (control != null)
			{
				// The colon is appended here, so "Name" shows as "Name:"; a null title shows just
				// ":".
				control.labelTitleField.Text = newValue?.ToString() + ":";
			}
		}
		public string TitleField
		{
			get { return (string)GetValue(TitleFieldProperty); }
			set { SetValue(TitleFieldProperty, value); }
		}

		public bool IsChecked
		{
			get { return (bool)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

		/// <summary>
		/// Runs only when IsChecked actually changes value. Setting switchField.IsToggled raises
		/// switchField_Toggled, which writes the same value back to IsChecked; as the value is
		/// unchanged, the callback does not run again and no loop occurs.
		/// </summary>
		static void SetBoolField(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as ViewFieldSwitchControl;
			if (control != null)
			{
				if ((Boolean)newValue)
				{
					control.entryField.Text = Resx.AppResources.Yes;
					control.switchField.IsToggled = true;
				}
				else
				{
					control.entryField.Text = Resx.AppResources.No;
					control.switchField.IsToggled = false;
				}
				if (control.CheckedChangedCommand != null)
				{
					// The command gets the control's BindingContext, not the new boolean, so
					// handlers must read IsChecked from their own data.
					control.CheckedChangedCommand.Execute(control.BindingContext);
				}
			}
		}

		public Color ColorUnfocused
		{
			get { return (Color)GetValue(ColorUnfocusedProperty); }
			set { SetValue(ColorUnfocusedProperty, value); }
		}

		static void SetColorFocused(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as ViewFieldSwitchControl;
			if (control != null)
			{
				// Only the title label takes this colour, and only once a value is set, since the
				// default does not reach this callback.
				control.labelTitleField.TextColor = (Color)newValue;
			}
		}

		public Color ColorFocused
		{
			get { return (Color)GetValue(ColorFocusedProperty); }
			set { SetValue(ColorFocusedProperty, value); }
		}

		static void SetFieldShort(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as ViewFieldSwitchControl;
			if (control != null)
			{
				// When FieldShort is false, the -20 side margins widen the box 20 units past each
				// edge of its layout slot.
				if ((Boolean)newValue)
					control.boxField.Margin = new Thickness(0, 0, 0, 0);
				else
					control.boxField.Margin = new Thickness(-20, 0, -20, 0);
			}
		}

		public Boolean FieldShort
		{
			get { return (bool)GetValue(FieldShortProperty); }
			set { SetValue(FieldShortProperty, value); }
		}

		static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as ViewFieldSwitchControl;
			if (control != null)
			{
				// Hiding the switch is the only visual effect; input is blocked separately by the
				// IsReadOnly checks in the two handlers.
				control.switchField.IsVisible = !((Boolean)newValue);
			}
		}

		public Boolean IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
		{
			if (!IsReadOnly)
			{
				// A tap anywhere on the control flips the state, so it toggles without touching
				// the switch itself.
				IsChecked = !IsChecked;
			}
		}

		void switchField_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
		{
			if (!IsReadOnly)
			{
				// Takes the switch's new value directly instead of flipping IsChecked.
				IsChecked = e.Value;
			}
		}

		public ICommand CheckedChangedCommand
		{
			get { return (ICommand)GetValue(CheckedChangedCommandProperty); }
			set { SetValue(CheckedChangedCommandProperty, value); }
		}
	}
}
