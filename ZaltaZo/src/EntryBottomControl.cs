/*
 * A single-line text entry with bindable border color, width and radius, which default to white, 0
 * and 0. Each CLR property wraps GetValue/SetValue on its static BindableProperty, so XAML values,
 * bindings and code share one store and raise change notifications. BindingMode.OneWay sends bound
 * values only from the source to the control.
 */
using System;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class EntryBottomControl : Entry
    {
        public static readonly BindableProperty BorderColorProperty =
                              BindableProperty.Create("BorderColor", typeof(Color), typeof(EntryBottomControl), Color.White, BindingMode.OneWay);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public static BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(Double), typeof(EntryBottomControl), Convert.ToDouble(0), BindingMode.OneWay);
        public static BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(Double), typeof(EntryBottomControl), Convert.ToDouble(0), BindingMode.OneWay);

        public Double BorderWidth
        {
            get { return (Double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public Double BorderRadius
        {
            get { return (Double)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }
    }
}
