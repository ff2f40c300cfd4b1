using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Curved background of the bottom button bar. Pages put it in the bar's row under their
    /// buttons, which are added after it and so drawn on top.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PathControl : ContentView
    {
        public PathControl()
        {
            InitializeComponent();
        }
    }
}
