// Stand-in for the Sharpnado.Shadows package (namespace Sharpnado.Shades), which NuGet doesn't serve here: a content
// view that carries shadow descriptions; drawing them belongs to the platform renderer.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://sharpnado.com", "Sharpnado.Shades")]

namespace Sharpnado.Shades
{
    /// <summary>
    /// Sets the package up at app start.
    /// </summary>
    public static class Initializer
    {
        /// <summary>
        /// Turns the package's logging on or off. The real package also registers its platform renderers; a headless
        /// run has no renderers and this stand-in writes no log, so there is nothing to set up.
        /// </summary>
        public static void Initialize(bool loggerEnable, bool debugLogEnable)
        {
        }
    }

    /// <summary>
    /// A content view drawn with shadows behind it.
    /// </summary>
    public class Shadows : ContentView
    {
        /// <summary>Bindable property of <see cref="CornerRadius"/>.</summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Shadows), 0);

        /// <summary>Bindable property of <see cref="Shades"/>.</summary>
        public static readonly BindableProperty ShadesProperty = BindableProperty.Create(nameof(Shades), typeof(IEnumerable<Shade>), typeof(Shadows));

        /// <summary>
        /// Corner radius of the shadows.
        /// </summary>
        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// The shadows to draw.
        /// </summary>
        public IEnumerable<Shade> Shades
        {
            get => (IEnumerable<Shade>)GetValue(ShadesProperty);
            set => SetValue(ShadesProperty, value);
        }
    }

    /// <summary>
    /// One shadow.
    /// </summary>
    public class Shade : BindableObject
    {
        /// <summary>Bindable property of <see cref="BlurRadius"/>.</summary>
        public static readonly BindableProperty BlurRadiusProperty = BindableProperty.Create(nameof(BlurRadius), typeof(double), typeof(Shade), 0d);

        /// <summary>Bindable property of <see cref="Opacity"/>.</summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(Shade), 1d);

        /// <summary>Bindable property of <see cref="Offset"/>.</summary>
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(Point), typeof(Shade), default(Point));

        /// <summary>Bindable property of <see cref="Color"/>.</summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Shade), Color.Black);

        /// <summary>
        /// Blur radius.
        /// </summary>
        public double BlurRadius
        {
            get => (double)GetValue(BlurRadiusProperty);
            set => SetValue(BlurRadiusProperty, value);
        }

        /// <summary>
        /// Opacity, 0 to 1.
        /// </summary>
        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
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
        /// Shadow colour.
        /// </summary>
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }

    /// <summary>
    /// XAML shorthand for a list of one shadow: <c>{sh:SingleShade BlurRadius=8, Opacity=0.2, Offset='0,0', Color=Black}</c>.
    /// </summary>
    public class SingleShadeExtension : IMarkupExtension<ReadOnlyCollection<Shade>>
    {
        /// <summary>
        /// Blur radius.
        /// </summary>
        public double BlurRadius { get; set; }

        /// <summary>
        /// Opacity, 0 to 1.
        /// </summary>
        public double Opacity { get; set; } = 1;

        /// <summary>
        /// Shift of the shadow from the view.
        /// </summary>
        public Point Offset { get; set; }

        /// <summary>
        /// Shadow colour.
        /// </summary>
        public Color Color { get; set; } = Color.Black;

        /// <summary>
        /// The one-shadow list.
        /// </summary>
        public ReadOnlyCollection<Shade> ProvideValue(System.IServiceProvider serviceProvider)
            => new ReadOnlyCollection<Shade>(new[] { new Shade { BlurRadius = BlurRadius, Opacity = Opacity, Offset = Offset, Color = Color } });

        object IMarkupExtension.ProvideValue(System.IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
