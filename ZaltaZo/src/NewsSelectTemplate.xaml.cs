/*
 * A content view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsSelectTemplate : ContentView {
        public NewsSelectTemplate() {
            // Loads the children declared in XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
