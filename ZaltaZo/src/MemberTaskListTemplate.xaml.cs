/*
 * A XAML-backed content view that adds no behaviour of its own beyond building its layout.
 */
using FFImageLoading.Forms;

using Newtonsoft.Json;

using SkiaSharp;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberTaskListTemplate : ContentView
    {
        #region Constructor

        public MemberTaskListTemplate()
        {
            // Builds the child elements declared in the compiled XAML; without this call the view
            // stays empty.
            InitializeComponent();
        }

        #endregion
    }
}
