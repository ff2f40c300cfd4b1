/*
 * A multi-line text editor with bindable border color, width and radius and left and right padding
 * values, which default to white, 0, 0, 5 and 5. Each CLR property wraps GetValue/SetValue on its
 * static BindableProperty. Values set in XAML, through a binding or in code therefore share one
 * store and raise change notifications. The constructor turns on spell checking and text
 * prediction.
 */
using System;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class EditorBottomControl : Editor
    {

        public static readonly BindableProperty BorderColorProperty =
                                            BindableProperty.Create("BorderColor", typeof(Color), typeof(EditorBottomControl), Color.White, BindingMode.OneWay);

        public static BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(Double), typeof(EditorBottomControl), Convert.ToDouble(0), BindingMode.OneWay);
        public static BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(Double), typeof(EditorBottomControl), Convert.ToDouble(0), BindingMode.OneWay);

        /// <summary>
        /// Padding is an int, so fractional values cannot be stored; both sides default to 5.
        /// </summary>
        public static BindableProperty LeftPaddingProperty = BindableProperty.Create("LeftPadding", typeof(int), typeof(EditorBottomControl), 5, BindingMode.OneWay);
        public static BindableProperty RightPaddingProperty = BindableProperty.Create("RightPadding", typeof(int), typeof(EditorBottomControl), 5, BindingMode.OneWay);


        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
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

        public int LeftPadding
        {
            get { return (int)GetValue(LeftPaddingProperty); }
            set { SetValue(LeftPaddingProperty, value); }
        }

        public int RightPadding
        {
            get { return (int)GetValue(RightPaddingProperty); }
            set { SetValue(RightPaddingProperty, value); }
        }

        /// <summary>
        /// These settings run at construction, so a later setter or XAML attribute can override
        /// them.
        /// </summary>
        public EditorBottomControl()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                IsSpellCheckEnabled = true;
                IsTextPredictionEnabled = true;
            }
            else
            {
                IsSpellCheckEnabled = true;
                IsTextPredictionEnabled = true;
            }
        }
    }
}
