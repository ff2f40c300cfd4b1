/*
 * Compiles and loads the XAML resource dictionary that defines the light general theme.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightGeneralTheme : ResourceDictionary
    {
        public LightGeneralTheme()
        {
            InitializeComponent();
        }
    }
}
