/*
 * Binds the page to a new alarms view model and, on first appearance, hooks each listed alarm's
 * AlarmChecked event, forwarding each toggle to the view model; UnsubcribedEvents detaches those
 * handlers.
 */
using Newtonsoft.Json;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class AlarmsPage : ContentPage
    {
        AlarmsViewModel _vm;
        /// <summary>
        /// Set after the first subscription pass so repeated OnAppearing calls don't attach
        /// handlers twice.
        /// </summary>
        bool _isInitEvents;
        public AlarmsPage()
        {
            InitializeComponent();

            _vm = new AlarmsViewModel();
            BindingContext = _vm;            
        }
        protected override void OnAppearing()
        {                       
            base.OnAppearing();            

            #region Suscribed Events
            if (!_isInitEvents)
            {
                foreach (var item in _vm.Alarms)
                {
                    item.AlarmChecked += Item_AlarmChecked;
                }
                _isInitEvents = true;
            }            
            #endregion            
        }
        private void Item_AlarmChecked(object sender, System.EventArgs e)
        {
            // The view model gets only sender.ToString(), so it must identify the alarm by that
            // string.
            _vm.AlarmChecked(sender.ToString());
        }
        public void UnsubcribedEvents()
        {
            // Detaching is skipped when OnAppearing never subscribed.
            if (_vm != null && _isInitEvents)
            {
                foreach (var item in _vm.Alarms)
                {
                    item.AlarmChecked -= Item_AlarmChecked;
                }
            }
        }
    }
}
