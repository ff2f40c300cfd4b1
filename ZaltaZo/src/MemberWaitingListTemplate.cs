/*
 * Reusable Xamarin.Forms view whose layout comes from XAML compiled at build time.
 */
namespace ZaltaZo
{
    using Xamarin.Forms;
    using Xamarin.Forms.PancakeView;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberWaitingListTemplate : ContentView
    {
        public MemberWaitingListTemplate()
        {
            // Loads the XAML-defined children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
