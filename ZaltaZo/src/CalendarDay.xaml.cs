using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// One day cell of CalendarControl. Its BindingContext is a CalendarThereIsData: the day number
    /// is shown with the text and circle colours of its StateDay.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarDay : ContentView
    {
        public CalendarDay()
        {
            InitializeComponent();
        }
    }
}
