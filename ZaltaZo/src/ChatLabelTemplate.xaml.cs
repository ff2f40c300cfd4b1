/*
 * Xamarin.Forms chat label view that loads its XAML and enlarges its main grid when bound to a
 * message whose Link marks it as a button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLabelTemplate : ContentView
    {
        public ChatLabelTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other binding context, including null, leaves the grid height as it was.
            if (BindingContext is Message message && message.Link == "BUTTON")
            {
                gridMain.HeightRequest = 52;
            }

        }
    }
}
