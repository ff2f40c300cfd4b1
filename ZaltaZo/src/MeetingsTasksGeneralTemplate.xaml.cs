/*
 * Takes a MainViewModel binding context, splits its MeetingsTasks into Scheduled, Pending and
 * Expired, and binds each to its own child view; scroll requests are then passed on to those
 * views.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingsTasksGeneralTemplate : ContentView
    {
        MeetingsTasksGeneralViewModel _vm;
        public MeetingsTasksGeneralTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var main = BindingContext as MainViewModel;
            // The binding context must be a MainViewModel; any other value, null included, leaves
            // main null and this line throws.
            _vm = main.MeetingsTasks;
            scheduled.BindingContext = _vm.Scheduled;
            pending.BindingContext = _vm.Pending;
            expired.BindingContext = _vm.Expired;
        }

        public void GoToPosition()
        {
            scheduled.GoToPosition();
        }

        public void GoToPositionLast(int position)
        {
            // Position 0 is scheduled and 1 is pending; any other value, such as 2 or -1, goes to
            // expired.
            if (position == 0)
                scheduled.GoToPositionLast();
            else if (position == 1)
                pending.GoToPositionLast();
            else
                expired.GoToPositionLast();
        }

    }
}
