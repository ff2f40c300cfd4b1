/*
 * Forwards each user action on the search filter view to the view model held in BindingContext,
 * which owns the filter state; the view keeps none of its own. Each handler casts BindingContext
 * to IGroupSelectFilterViewModel and calls the matching method, so each control's behaviour lives
 * in that interface's implementation. Date and selection handlers call with no arguments, while
 * the type checkbox handlers pass their CheckedChangedEventArgs on.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchOptionsTemplate : ContentView
    {
        public SearchOptionsTemplate()
        {
            // Builds the XAML-defined content, which the XamlCompilation attribute compiles ahead
            // of time; it must run before any named child element is touched.
            InitializeComponent();
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if BindingContext holds an object not
        /// implementing the interface; if it is null the cast yields null and ?. skips the call.
        /// Unlike the type handlers, this one does not pass e on.
        /// </summary>
        void OnBackDateStartClick(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnBackDateStartClick();
        }

        /// <summary>
        /// The date step handlers send no data, so the new date must be worked out inside the view
        /// model.
        /// </summary>
        void OnFwdDateStartClick(System.Object sender, System.EventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnFwdDateStartClick();
        }

        void OnBackDateEndClick(System.Object sender, System.EventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnBackDateEndClick();
        }

        void OnFwdDateEndClick(System.Object sender, System.EventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnFwdDateEndClick();
        }

        private void OncreatedBySelectionChanged(System.Object sender, System.EventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OncreatedBySelectionChanged();
        }

        private void OnprofileAssinedToChanged(System.Object sender, System.EventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnprofileAssinedToChanged();
        }

        /// <summary>
        /// e carries the checkbox's new state in e.Value, which the view model receives unchanged.
        /// </summary>
        private void OnTypeMeetingChanged(System.Object sender, CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnTypeMeetingChanged(e);
        }

        private void OnTypeContactChanged(System.Object sender, CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnTypeContactChanged(e);
        }

        private void OnTypeAppointmentChanged(System.Object sender, CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnTypeAppointmentChanged(e);
        }

        private void OnTypeTaskChanged(System.Object sender, CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnTypeTaskChanged(e);
        }

        private void OnTypeReminderChanged(System.Object sender, CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnTypeReminderChanged(e);
        }

        private void OnTypePublicationChanged(System.Object sender, CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnTypePublicationChanged(e);
        }

        private void OnTypePublicationVisibleChanged(System.Object sender, CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnTypePublicationVisibleChanged(e);
        }

        private void OnTypeProfileChanged(System.Object sender, CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnTypeProfileChanged(e);
        }

        private void OnTypeProfileVisibleChanged(System.Object sender, CheckedChangedEventArgs e)
        {
            ((IGroupSelectFilterViewModel)BindingContext)?.OnTypeProfileVisibleChanged(e);
        }
    }
}
