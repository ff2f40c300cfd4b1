/*
 * A contact card view whose grid columns are switched by two bindable bool properties, and whose
 * tap hands the bound contact to its own view command. WithChecked sets the fourth grid column to
 * 40 or 0 wide, and WithMargin collapses the first column when set to false.
 */
using System;
using Xamarin.Forms;

namespace ZaltaZo
{
    public partial class ContactListTemplate : ContentView
    {
        /// <summary>
        /// Both properties default to true, and propertyChanged fires only when a value actually
        /// changes. At the default, the column widths therefore come from the XAML, and the
        /// callbacks first run when a property is set to false.
        /// </summary>
        public static readonly BindableProperty WithCheckedProperty = BindableProperty.Create("WithChecked", typeof(bool), typeof(ContactListTemplate), true, BindingMode.TwoWay, propertyChanged: SetFieldWithChecked);
        public static readonly BindableProperty WithMarginProperty = BindableProperty.Create("WithMargin", typeof(bool), typeof(ContactListTemplate), true, BindingMode.TwoWay, propertyChanged: SetFieldWithMargin);

        public ContactListTemplate()
        {
            InitializeComponent();
        }

        private static void SetFieldWithChecked(BindableObject bindable, Object oldValue, Object newValue)
        {
            ContactListTemplate contactListTemplate = (ContactListTemplate)bindable;
            if(contactListTemplate != null)
            {
                if((bool)newValue)
                {
                    // Index 3 is the fourth column: it is 40 units wide when shown and 0 when
                    // hidden.
                    contactListTemplate.gridCard.ColumnDefinitions[3].Width = new GridLength(40);
                }
                else
                {
                    contactListTemplate.gridCard.ColumnDefinitions[3].Width = new GridLength(0);
                }
            }
        }

        public bool WithChecked
        {
            get => (bool)GetValue(WithCheckedProperty);
            set => SetValue(WithCheckedProperty, value);
        }

        private static void SetFieldWithMargin(BindableObject bindable, Object oldValue, Object newValue)
        {
            ContactListTemplate contactListTemplate = (ContactListTemplate)bindable;
            if(contactListTemplate != null)
            {
                // Only false is acted on, setting column 0 to width 0. True leaves the current
                // width as it is, so false followed by true keeps the column collapsed.
                if(!(bool)newValue)
                {
                    contactListTemplate.gridCard.ColumnDefinitions[0].Width = new GridLength(0);
                }
            }
        }

        public bool WithMargin
        {
            get => (bool)GetValue(WithMarginProperty);
            set => SetValue(WithMarginProperty, value);
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // The command runs only when the context is a UserProfile with a non-null ViewCommand,
            // and that profile is passed as the command parameter.
            if(BindingContext is UserProfile contact && contact.ViewCommand != null)
            {
                contact.ViewCommand.Execute(BindingContext);
            }
        }
    }
}
