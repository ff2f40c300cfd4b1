/*
 * A XAML-defined view whose tap handler passes its bound group to IGroupSelectViewModel.OpenGroup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MeetingListSelectTemplate : ContentView
	{
		public MeetingListSelectTemplate ()
		{
			InitializeComponent ();
		}

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The cast throws if BindingContext is not an IGroup, and a null BindingContext
            // reaches OpenGroup as null.
            await IGroupSelectViewModel.OpenGroup((IGroup)BindingContext);
        }
    }
}
