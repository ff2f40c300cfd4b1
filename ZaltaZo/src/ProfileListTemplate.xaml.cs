/*
 * Shows a profile card whose third grid column can be collapsed through a bindable flag, and
 * forwards taps to the bound profile's view command. The flag defaults to true and binds two-way,
 * and its change callback resizes the column.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileListTemplate : ContentView
    {
        public ProfileListTemplate()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty WithCheckedProperty =
            BindableProperty.Create(nameof(WithChecked), typeof(bool), typeof(ProfileListTemplate), true, BindingMode.TwoWay, null, SetFieldWithChecked);

        /// <summary>
        /// Column index 2 of gridCard gets width 40 when the flag is true and 0 when it is false,
        /// so it collapses without being removed; gridCard needs at least three columns.
        /// </summary>
        static void SetFieldWithChecked(BindableObject bindable, object oldValue, object newValue)
        {
            var template = (ProfileListTemplate)bindable;

            if (template != null)
            {
                if ((bool)newValue)
                    template.gridCard.ColumnDefinitions[2].Width = new GridLength(40);
                else
                    template.gridCard.ColumnDefinitions[2].Width = new GridLength(0);
            }
        }

        public bool WithChecked
        {
            get => (bool)GetValue(WithCheckedProperty);
            set => SetValue(WithCheckedProperty, value);
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A null context passes the cast and is skipped below, but a context of another type
            // throws InvalidCastException.
            var tapped = (UserProfile)BindingContext;
            if ((tapped != null) && (tapped.ViewCommand != null))
            {
                tapped.ViewCommand.Execute(BindingContext);
            }
        }
    }
}
