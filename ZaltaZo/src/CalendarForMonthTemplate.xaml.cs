/*
 * Code-behind for a compiled-XAML ContentView that builds its markup and exposes two named
 * elements, a CalendarControl and a MeetingsTasksTemplate, through read-only properties for
 * callers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarForMonthTemplate : ContentView
	{
		public CalendarForMonthTemplate()
		{
			InitializeComponent();
		}

        public CalendarControl Calendar
        {
            get
            {
                return calendar;
            }
        }

        public MeetingsTasksTemplate ListObjects
        {
            get
            {
                return listObjects;
            }
        }
	}
}
