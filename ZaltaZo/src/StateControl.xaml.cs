/*
 * A content view whose single label shows a glyph and a color picked by a string state code, and
 * whose size follows an integer size value. Each bindable property has a static change callback
 * that casts the bindable back to this control and rewrites the label. The property wrappers go
 * through SetValue, so assignments from code or bindings both reach these callbacks.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StateControl : ContentView
    {
        /// <summary>
        /// The binding mode is two-way, so a value written to State on the control can flow back to
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty StateProperty
            = BindableProperty.Create("State", typeof(string), typeof(StateControl), "2", BindingMode.TwoWay,null, SetState);

        public string State
        {
            get { return (string)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Maps codes "1" to "4" to a glyph and a color resource. Codes "2" and "4" share the
        /// ColorAccept color but use different glyphs. Any other code hits default and leaves the
        /// previous glyph and color showing.
        /// </summary>
        static void SetState(BindableObject bindable, object oldValue, object newValue)
        {
            StateControl stateControl = bindable as StateControl;
            if (stateControl == null)
                return;

            // A null state is treated as code "1", so clearing the value shows the ColorDoubt
            // glyph instead of keeping the old one.
            if (newValue == null)
                newValue = "1";

            switch (newValue.ToString())
            {
                case "1":
                    stateControl.labelState.Text = "\uF2D7";
                    stateControl.labelState.TextColor = ResourceHelper.FindResource<Color>("ColorDoubt");
                    break;
                case "2":
                    stateControl.labelState.Text = "\uF12F";
                    stateControl.labelState.TextColor = ResourceHelper.FindResource<Color>("ColorAccept");
                    break;
                case "3":
                    stateControl.labelState.Text = "\uF159";
                    stateControl.labelState.TextColor = ResourceHelper.FindResource<Color>("ColorNotAccept");
                    break;
                case "4":
                    stateControl.labelState.Text = "\uF12C";
                    stateControl.labelState.TextColor = ResourceHelper.FindResource<Color>("ColorAccept");
                    break;
                default:
                    break;
            }
        }

        public static readonly BindableProperty SizeEnumProperty
            = BindableProperty.Create("SizeEnum", typeof(int), typeof(StateControl), (int)SizeEnumContainer.Medium, BindingMode.OneWay, null, SetSizeEnum);

        public int SizeEnum
        {
            get { return (int)GetValue(SizeEnumProperty); }
            set { SetValue(SizeEnumProperty, value); }
        }

        /// <summary>
        /// Sets the label's height, width and font size from the size value. A value outside the
        /// three named cases leaves the label as it was.
        /// </summary>
        static void SetSizeEnum(BindableObject bindable, object oldValue, object newValue)
        {
            StateControl stateControl = bindable as StateControl;
            if (stateControl == null)
                return;
            // The property is typed int rather than the enum, so the boxed value is unboxed to int
            // and each enum member is cast to int for the comparison.
            switch ((int)newValue)
            {
                case (int)SizeEnumContainer.Small:
                    stateControl.labelState.HeightRequest = 20;
                    stateControl.labelState.WidthRequest = 20;
                    stateControl.labelState.FontSize = 22;
                    break;
                case (int)SizeEnumContainer.Medium:
                    stateControl.labelState.HeightRequest = 25;
                    stateControl.labelState.WidthRequest = 25;
                    stateControl.labelState.FontSize = 24;
                    break;
                case (int)SizeEnumContainer.Big:
                    stateControl.labelState.HeightRequest = 18;
                    stateControl.labelState.WidthRequest = 18;
                    stateControl.labelState.FontSize = 18;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The change callbacks write to labelState, so they rely on InitializeComponent having
        /// loaded the XAML content first.
        /// </summary>
        public StateControl()
        {
            InitializeComponent();
        }
    }
}
