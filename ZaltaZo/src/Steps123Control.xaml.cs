/*
 * Shows a one-, two- or three-stage progress indicator whose look is driven by a single integer
 * Step property. Each change of Step runs SetInterface, which splits the number's digits into a
 * current stage and a stage count. It then collapses or restores two grid columns to fit the
 * count, and colours the circles and connecting lines defined in the XAML.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Steps123Control : ContentView
    {
        /// <summary>
        /// Step packs two values into one number: the first digit is the current stage and the
        /// remaining digits are the stage count, so 23 means stage 2 of 3.
        /// </summary>
        public static BindableProperty StepProperty = BindableProperty.Create("Step", typeof(int), typeof(Steps123Control), defaultValue: 0,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetInterface);

        public int Step
        {
            get => (int)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }

        /// <summary>
        /// Decodes the new Step value from its decimal text. For example, 12 splits into "1" and
        /// "2", giving stage 1 in a two-stage layout.
        /// </summary>
        private static void SetInterface(BindableObject view, object oldValue, object newValue)
        {
            string value = newValue.ToString();
            int step, size;
            // A single-digit value such as 0 or 5 carries no count, so it falls back to stage 1 of
            // 3.
            if (value.Length > 1)
            {
                step = Convert.ToInt16(value.Substring(0, 1));
                size = Convert.ToInt16(value.Substring(1));
            }
            else
            {
                step = 1;
                size = 3;
            }
            Steps123Control control = view as Steps123Control;
            if (control != null)
            {
                // Any count other than 2 restores the three-stage widths of 48 and 24; a count of
                // 2 collapses grid columns 3 and 4 to zero width.
                if (size == 2)
                {
                    control.gridMain.ColumnDefinitions[3].Width = new GridLength(0);
                    control.gridMain.ColumnDefinitions[4].Width = new GridLength(0);
                } else
                {
                    control.gridMain.ColumnDefinitions[3].Width = new GridLength(48);
                    control.gridMain.ColumnDefinitions[4].Width = new GridLength(24);
                }
                // Stage n colours circles 1 to n and the lines between them with the accent
                // colour, and greys the rest; a stage outside 1–3 leaves the colours as they were.
                switch (step)
                {
                    case 1:
                        control.Circle1.BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor");
                        control.Circle2.BackgroundColor = ResourceHelper.FindResource<Color>("GrayConstratGray5");
                        control.Circle3.BackgroundColor = ResourceHelper.FindResource<Color>("GrayConstratGray5");
                        control.Line1.BackgroundColor = ResourceHelper.FindResource<Color>("GrayConstratGray5");
                        control.Line2.BackgroundColor = ResourceHelper.FindResource<Color>("GrayConstratGray5");
                        break;
                    case 2:
                        control.Circle1.BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor");
                        control.Circle2.BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor");
                        control.Circle3.BackgroundColor = ResourceHelper.FindResource<Color>("GrayConstratGray5");
                        control.Line1.BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor");
                        control.Line2.BackgroundColor = ResourceHelper.FindResource<Color>("GrayConstratGray5");
                        break;
                    case 3:
                        control.Circle1.BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor");
                        control.Circle2.BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor");
                        control.Circle3.BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor");
                        control.Line1.BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor");
                        control.Line2.BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor");
                        break;
                    default:
                        break;
                }
            }
        }

        public Steps123Control()
        {
            // Builds gridMain, the circles and the lines from the XAML, which SetInterface relies
            // on.
            InitializeComponent();
        }
    }
}
