/*
 * Shows a group's upcoming and past events. The page applies the channel theme, binds itself to a
 * new view model, adds a new-event toolbar button only when editing is allowed, and reapplies the
 * theme and notifies the view model each time it appears.
 */
using Xamarin.Forms;

namespace ZaltaZo {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MeetingsOfGroupPage : global::Xamarin.Forms.ContentPage {
        private MeetingsOfGroupViewModel _vm;
        
        public MeetingsOfGroupPage() {
            ZaltaZo.AppShellRoutes.SetChannelTheme();
            this.InitializeComponent();
            
            _vm = new MeetingsOfGroupViewModel();
            this.BindingContext = _vm;

            // CanEdit is read once here, so a later change never adds or removes the button.
            if (_vm.CanEdit) {
                var saveButton = new ToolbarItem {
                    Order = ToolbarItemOrder.Primary,
                    IconImageSource = new FontImageSource {
                        FontFamily = "MaterialCommunityIcons",
                        Glyph = "\uF415",
                        Size = 26
                    },
                    Command = _vm.NewEventCommand
                };
                this.ToolbarItems.Add(saveButton);
            }
            // Each event section binds to its own list rather than inheriting the page's view
            // model.
            this.eventNext.BindingContext = _vm.EventsNext;
            this.eventPast.BindingContext = _vm.EventsPast;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ZaltaZo.AppShellRoutes.SetChannelTheme();
            if (_vm != null)
                _vm.OnAppearing();
        }
    }
}
