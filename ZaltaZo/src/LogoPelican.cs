using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// The app's logo picture, the same splash image the About page shows.
    /// </summary>
    public class LogoPelican : Image
    {
        public LogoPelican()
        {
            Source = "splash.png";
            Aspect = Aspect.AspectFit;
            HeightRequest = 120;
            WidthRequest = 120;
        }
    }
}
