// Stand-in for the Xamarin.Forms.PancakeView package, which NuGet doesn't serve here: a content view with rounded
// corners, a border and a drop shadow; the drawing itself belongs to the platform renderer.
namespace Xamarin.Forms.PancakeView
{
    /// <summary>
    /// A content view with rounded corners, a border and a shadow.
    /// </summary>
    public class PancakeView : ContentView
    {
        /// <summary>Bindable property of <see cref="CornerRadius"/>.</summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));

        /// <summary>Bindable property of <see cref="Border"/>.</summary>
        public static readonly BindableProperty BorderProperty = BindableProperty.Create(nameof(Border), typeof(Border), typeof(PancakeView), propertyChanged: Adopt);

        /// <summary>Bindable property of <see cref="Shadow"/>.</summary>
        public static readonly BindableProperty ShadowProperty = BindableProperty.Create(nameof(Shadow), typeof(DropShadow), typeof(PancakeView), propertyChanged: Adopt);

        /// <summary>
        /// Radius of each corner.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// The border; null draws none.
        /// </summary>
        public Border Border
        {
            get => (Border)GetValue(BorderProperty);
            set => SetValue(BorderProperty, value);
        }

        /// <summary>
        /// The drop shadow; null draws none.
        /// </summary>
        public DropShadow Shadow
        {
            get => (DropShadow)GetValue(ShadowProperty);
            set => SetValue(ShadowProperty, value);
        }

        /// <summary>
        /// Makes the view the parent of its border and shadow, so their resources and binding context come from it.
        /// </summary>
        static void Adopt(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue is Element oldElement)
            {
                oldElement.Parent = null;
            }
            if (newValue is Element newElement)
            {
                newElement.Parent = (Element)bindable;
            }
        }
    }

    /// <summary>
    /// The border of a <see cref="PancakeView"/>.
    /// </summary>
    public class Border : Element
    {
        /// <summary>Bindable property of <see cref="Color"/>.</summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Border), Color.Default);

        /// <summary>Bindable property of <see cref="Thickness"/>.</summary>
        public static readonly BindableProperty ThicknessProperty = BindableProperty.Create(nameof(Thickness), typeof(int), typeof(Border), 0);

        /// <summary>
        /// Line colour.
        /// </summary>
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>
        /// Line width.
        /// </summary>
        public int Thickness
        {
            get => (int)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }
    }

    /// <summary>
    /// The drop shadow of a <see cref="PancakeView"/>.
    /// </summary>
    public class DropShadow : Element
    {
        /// <summary>Bindable property of <see cref="Color"/>.</summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(DropShadow), Color.Black);

        /// <summary>Bindable property of <see cref="Offset"/>.</summary>
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(Point), typeof(DropShadow), default(Point));

        /// <summary>Bindable property of <see cref="BlurRadius"/>.</summary>
        public static readonly BindableProperty BlurRadiusProperty = BindableProperty.Create(nameof(BlurRadius), typeof(float), typeof(DropShadow), 10f);

        /// <summary>Bindable property of <see cref="Opacity"/>.</summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(float), typeof(DropShadow), 0.4f);

        /// <summary>
        /// Shadow colour.
        /// </summary>
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>
        /// Shift of the shadow from the view.
        /// </summary>
        public Point Offset
        {
            get => (Point)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        /// <summary>
        /// Blur radius.
        /// </summary>
        public float BlurRadius
        {
            get => (float)GetValue(BlurRadiusProperty);
            set => SetValue(BlurRadiusProperty, value);
        }

        /// <summary>
        /// Shadow opacity, 0 to 1.
        /// </summary>
        public float Opacity
        {
            get => (float)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }
    }
}
