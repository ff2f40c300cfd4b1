/*
 * A XAML content view with no logic beyond loading its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchGeneralTemplate : ContentView {
        public SearchGeneralTemplate() {
            // Builds the child controls defined in the XAML.
            InitializeComponent();
        }
    }
}
