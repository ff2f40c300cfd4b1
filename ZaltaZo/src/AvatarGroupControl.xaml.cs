/*
 * Shows an image clipped to a rounded square whose side follows the bindable HeightGroup. Setting
 * HeightGroup stores the value through HeightGroupProperty, and that property's change callback
 * SetHeightGroup resizes imageGroup and rebuilds its clip.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvatarGroupControl : Image
    {
        public AvatarGroupControl()
        {
            InitializeComponent();
        }

        public static BindableProperty HeightGroupProperty = BindableProperty.Create("HeightGroup", typeof(double), typeof(AvatarGroupControl), Convert.ToDouble(60), defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetHeightGroup);
        /// <summary>
        /// Uses the new value as both the width and height of imageGroup and clips it to a
        /// rectangle of that size, starting at the origin, with a fixed corner radius of 5. For
        /// example, 60 gives a 60×60 clip with 5-unit rounded corners.
        /// </summary>
        private static void SetHeightGroup(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as AvatarGroupControl;
            if (control != null)
            {
                var heightGroup = Convert.ToDouble(newValue);
                control.imageGroup.WidthRequest = heightGroup;
                control.imageGroup.HeightRequest = heightGroup;
                control.imageGroup.Clip = new RoundRectangleGeometry
                {
                    CornerRadius = 5,
                    Rect = new Rect(0, 0, heightGroup, heightGroup)
                };
            }
        }

        public double HeightGroup
        {
            get { return (double)GetValue(HeightGroupProperty); }
            set { SetValue(HeightGroupProperty, value); }
        }
    }
}
