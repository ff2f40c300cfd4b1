/*
 * A tappable view that hands its bound group to IGroupSelectViewModel.OpenGroup when tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskListSelectTemplate : ContentView
	{

        public TaskListSelectTemplate()
		{
			InitializeComponent ();
		}
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Throws if BindingContext is not an IGroup; a null context is passed on as null.
            await IGroupSelectViewModel.OpenGroup((IGroup)BindingContext);
        }
    }
}
