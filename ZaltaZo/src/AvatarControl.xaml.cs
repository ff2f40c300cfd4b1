/*
 * Shows an image clipped to a circle whose size follows the bindable Diameter. Setting Diameter
 * stores the value through DiameterProperty, and that property's change callback SetDiameterField
 * resizes imageCircle and rebuilds its elliptical clip.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvatarControl : Image
    {
        public AvatarControl()
        {
            InitializeComponent();
        }

        public static BindableProperty DiameterProperty = BindableProperty.Create("Diameter", typeof(double), typeof(AvatarControl), Convert.ToDouble(60), defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetDiameterField);
        /// <summary>
        /// Makes imageCircle a square with sides equal to the new diameter and clips it to an
        /// ellipse with both radii at half that size, centred at the same point. For example, 60
        /// gives a 60×60 box clipped to a circle of radius 30 centred at (30, 30).
        /// </summary>
        private static void SetDiameterField(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as AvatarControl;
            if (control != null)
            {
                var diameterSize = Convert.ToDouble(newValue);
                var center = diameterSize / 2;
                control.imageCircle.WidthRequest = diameterSize;
                control.imageCircle.HeightRequest = diameterSize;
                control.imageCircle.Clip = new EllipseGeometry()
                {
                    RadiusX = center,
                    RadiusY = center,
                    Center = new Point(center, center)
                };
            }
        }
        public double Diameter
        {
            get { return (double)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }
    }
}
