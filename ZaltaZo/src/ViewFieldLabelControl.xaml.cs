/*
 * Shows a string in a XAML-defined label named entryLabelField and exposes bindable properties for
 * that text, its color and its horizontal alignment. Each property's change handler copies the new
 * value straight onto the label. Xamarin.Forms does not raise these handlers for a property's
 * default value, so until a value is set the label keeps whatever its XAML gives it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewFieldLabelControl : ContentView
	{
		public static readonly BindableProperty TextFieldProperty =
			BindableProperty.Create(nameof(TextField), typeof(string), typeof(ViewFieldLabelControl),
			string.Empty, propertyChanged: SetTextField, defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty ColorUnfocusedProperty =
			BindableProperty.Create(nameof(ColorUnfocused), typeof(Color), typeof(ViewFieldLabelControl),
				ResourceHelper.FindResource<Color>("Gray10"),

				BindingMode.OneWay);
		public static readonly BindableProperty TextColorFieldProperty =
			BindableProperty.Create(nameof(TextColorField), typeof(Color), typeof(ViewFieldLabelControl),
				ResourceHelper.FindResource<Color>("BaseTextColor"),
				propertyChanged: SetTextColorField, defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty HorizontalTextAlignmentProperty =
			BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(ViewFieldLabelControl),
			TextAlignment.Start, propertyChanged: SetTextAlignment, defaultBindingMode: BindingMode.OneWay);

		public ViewFieldLabelControl()
		{
			// Builds entryLabelField from the XAML; the static change handlers below write to it.
			InitializeComponent();
		}

		public string TextField
		{
			get => (string)GetValue(TextFieldProperty);
			set => SetValue(TextFieldProperty, value);
		}
		static void SetTextField(BindableObject bindable, object oldValue, object newValue)
		{
			// The handler is static and shared by all instances, so it casts the sender; any other
			// object type is ignored.
			var control = bindable as ViewFieldLabelControl;
			if (control != null)
			{
				// A null value clears the label text instead of throwing.
				control.entryLabelField.Text = newValue?.ToString();
			}
		}

		public Color ColorUnfocused
		{
			get => (Color)GetValue(ColorUnfocusedProperty);
			set => SetValue(ColorUnfocusedProperty, value);
		}

		public Color TextColorField
		{
			get => (Color)GetValue(TextColorFieldProperty);
			set => SetValue(TextColorFieldProperty, value);
		}
		static void SetTextColorField(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as ViewFieldLabelControl;
			if (control != null)
			{
				// The unboxing relies on the property holding a Color, which its declared type
				// enforces.
				control.entryLabelField.TextColor = (Color)newValue;
			}
		}

		public TextAlignment HorizontalTextAlignment
		{
			get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
			set => SetValue(HorizontalTextAlignmentProperty, value);
		}
		static void SetTextAlignment(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as ViewFieldLabelControl;
			if (control != null)
			{
				control.entryLabelField.HorizontalTextAlignment = (TextAlignment)newValue;
			}
		}
	}
}
