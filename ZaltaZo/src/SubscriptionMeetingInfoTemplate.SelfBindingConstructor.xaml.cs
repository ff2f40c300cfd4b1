/*
 * Builds a compiled XAML view whose inner content binds to the view's own properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionMeetingInfoTemplate : ContentView
    {
        public SubscriptionMeetingInfoTemplate()
        {
            InitializeComponent();

            // Set on Content, not on this, so the view itself still inherits its parent's binding
            // context; this must come after InitializeComponent creates Content.
            this.Content.BindingContext = this;
        }
    }
}
