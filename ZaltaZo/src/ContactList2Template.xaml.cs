/*
 * Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// ContactList2Template
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactList2Template : ContentView
    {

        /// <summary>
        /// Construtor
        /// </summary>
        public ContactList2Template()
        {
            // Loads the children declared in XAML; without this call the view stays empty.
            InitializeComponent();
        }

    }
}
