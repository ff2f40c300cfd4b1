using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Round counter shown over a tab or a list card, for example the number of unread messages.
    /// Its colour is the BackgroundColor; with AutoHide it hides while the count is empty or 0.
    /// </summary>
    public class Badge : Frame
    {
        private readonly Label _label;

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(Badge), string.Empty,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var badge = (Badge)bindable;
                    badge._label.Text = (string)newValue;
                    badge.UpdateIsVisible();
                });

        /// <summary>
        /// The count shown; bound counts arrive as their text.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(Badge), Color.White,
                propertyChanged: (bindable, oldValue, newValue) => ((Badge)bindable)._label.TextColor = (Color)newValue);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public static readonly BindableProperty AutoHideProperty =
            BindableProperty.Create("AutoHide", typeof(bool), typeof(Badge), false,
                propertyChanged: (bindable, oldValue, newValue) => ((Badge)bindable).UpdateIsVisible());

        /// <summary>
        /// True hides the badge while Text is empty or "0".
        /// </summary>
        public bool AutoHide
        {
            get => (bool)GetValue(AutoHideProperty);
            set => SetValue(AutoHideProperty, value);
        }

        public static readonly BindableProperty CornerRadiusBadgeProperty =
            BindableProperty.Create("CornerRadiusBadge", typeof(float), typeof(Badge), -1f,
                propertyChanged: (bindable, oldValue, newValue) => ((Badge)bindable).CornerRadius = (float)newValue);

        /// <summary>
        /// Corner radius; unset, the badge is round. 0 gives a square badge.
        /// </summary>
        public float CornerRadiusBadge
        {
            get => (float)GetValue(CornerRadiusBadgeProperty);
            set => SetValue(CornerRadiusBadgeProperty, value);
        }

        public Badge() : this(20, 12)
        {
        }

        /// <summary>
        /// Builds a badge of the given height and font size.
        /// </summary>
        protected Badge(double size, double fontSize)
        {
            HasShadow = false;
            Padding = new Thickness(size / 4, 0);
            HeightRequest = size;
            MinimumWidthRequest = size;
            CornerRadius = (float)(size / 2);
            _label = new Label
            {
                FontSize = fontSize,
                TextColor = TextColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Content = _label;
        }

        private void UpdateIsVisible()
        {
            IsVisible = !AutoHide || (!string.IsNullOrEmpty(Text) && Text != "0");
        }
    }
}
