/*
 * Binds a RepetitionViewModel as the page's context and forwards each repeat item's ItemChecked
 * event to it. Handlers attach once, on first appearance, and UnsubcribedEvents detaches them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RepetitionPage : ContentPage
    {
        RepetitionViewModel _vm;
        /// <summary>
        /// Set after the first subscription so later appearances don't attach the handler again,
        /// which would call RepetitionChecked twice per check.
        /// </summary>
        bool _isInitEvents;
        public RepetitionPage()
        {
            InitializeComponent();
            _vm = new RepetitionViewModel();
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!_isInitEvents)
            {
                foreach (var check in _vm.RepeatList)
                {
                    check.ItemChecked += Item_RepeatChecked;
                }
                _isInitEvents = true;
            }
        }

        void Item_RepeatChecked(object sender, EventArgs e)
        {
            // The view model gets only the sender's ToString() text, so that string identifies the
            // checked repetition.
            _vm.RepetitionChecked(sender.ToString());
        }

        public void UnsubcribedEvents()
        {
            if (_isInitEvents && _vm != null)
            {
                foreach (var check in _vm.RepeatList)
                {
                    check.ItemChecked -= Item_RepeatChecked;
                }
            }
        }
    }
}
