/*
 * Content view compiled from XAML whose code only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberListTemplate : ContentView
    {
        public MemberListTemplate()
        {
            // Without this call, the children defined in XAML are never created.
            InitializeComponent();
        }
    }
}
