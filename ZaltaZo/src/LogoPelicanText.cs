using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// The app's name written under the logo, in the logo colour. The name is the app assembly's.
    /// </summary>
    public class LogoPelicanText : Label
    {
        public LogoPelicanText()
        {
            Text = typeof(LogoPelicanText).Assembly.GetName().Name;
            FontSize = 36;
            FontAttributes = FontAttributes.Bold;
            HorizontalTextAlignment = TextAlignment.Center;
            SetDynamicResource(TextColorProperty, "AccentColorPelican");
        }
    }
}
