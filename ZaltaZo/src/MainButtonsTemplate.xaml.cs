/*
 * Defines a reusable row of buttons. The constructor adjusts the grid and activity indicator once,
 * from the stored page setting and the platform. Later, whenever the binding context becomes a
 * MainViewModel, it binds two labels' text colour to the visibility flag of whichever collection
 * the view model has.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainButtonsTemplate : ContentView
    {
        public MainButtonsTemplate()
        {
            InitializeComponent();
            // The null check skips the Settings lookup when no database instance exists.
            if (AppShellViewModel.DatabaseInstance != null && AppShellViewModel.DatabaseInstance.Settings.PageExtra == PageEnum.GetNewsId())
            {
                // Index 3 needs the XAML grid to define at least four columns.
                gridButtons.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
            }

            if (Device.RuntimePlatform == "Android")
            {
                activityIndicator.HeightRequest = 30;
                activityIndicator.WidthRequest = 30;
            }
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            MainViewModel mvm = BindingContext as MainViewModel;
            if (mvm != null)
            {
                string path = string.Empty;
                // Topics wins when both collections are set.
                if (mvm.Topics != null)
                {
                    path = "Topics.IsVisibleViewModel";
                }
                else if (mvm.Folders != null)
                {
                    path = "Folders.IsVisibleViewModel";
                }
                // The converter turns the bound visibility value into a colour.
                labelExtra1.SetBinding(Label.TextColorProperty, path, BindingMode.Default, new ButtonTabSelectedConverter());
                labelExtra2.SetBinding(Label.TextColorProperty, path, BindingMode.Default, new ButtonTabSelectedConverter());
            }
        }
    }
}
