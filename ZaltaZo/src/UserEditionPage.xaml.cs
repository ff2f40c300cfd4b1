/*
 * Builds the user edition screen. It creates a UserEditionViewModel as the page's binding context
 * and uses its Id to put one of four templates into row 0 of gridMain. It then adds a cancel/next
 * button bar to row 1. The templates and the button commands all point at the same view model
 * instance. Id "4" turns the next button into a delete button with its own color, and any other Id
 * keeps the save label. An exception during construction is shown as an error dialog instead of
 * leaving the constructor.
 */
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Page from user details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserEditionPage : ContentPage
    {
        /// <summary>
        /// The one view model shared by the page, the chosen template and the button commands.
        /// </summary>
        private UserEditionViewModel _vm;

        /// <summary>
        /// Init Page.
        /// </summary>
        public UserEditionPage()
        {
            try
            {
                InitializeComponent();

                // The view model must exist before the switch below, because its Id picks the
                // template and its commands are wired into the button bar.
                _vm = new UserEditionViewModel();
                BindingContext = _vm;
                // An Id that matches none of the four cases, null included, adds no template, so
                // row 0 stays empty and only the button bar is added.
                switch (_vm.Id)
                {
                    case "1":
                        // // Create Control.
                        UserIdentifierTemplate Control_Identifier = new UserIdentifierTemplate
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BindingContext = _vm,
                        };
                        // Row 0 holds the chosen template, and row 1 is kept for the button bar
                        // added below.
                        Grid.SetRow(Control_Identifier, 0);
                        Grid.SetColumn(Control_Identifier, 0);
                        gridMain.Children.Add(Control_Identifier);
                        break;
                    case "2":
                        // // Create Control.
                        UserEmailTemplate Control_Email = new UserEmailTemplate
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BindingContext = _vm,
                        };
                        Grid.SetRow(Control_Email, 0);
                        Grid.SetColumn(Control_Email, 0);
                        gridMain.Children.Add(Control_Email);
                        break;
                    case "3":
                        // // Create Control.
                        UserPasswordTemplate Control_password = new UserPasswordTemplate
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BindingContext = _vm,
                        };
                        Grid.SetRow(Control_password, 0);
                        Grid.SetColumn(Control_password, 0);
                        gridMain.Children.Add(Control_password);
                        break;
                    case "4":
                        // // Create Control.
                        UserDeleteUserTemplate Control_DeleteUser = new UserDeleteUserTemplate
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BindingContext = _vm,
                        };
                        Grid.SetRow(Control_DeleteUser, 0);
                        Grid.SetColumn(Control_DeleteUser, 0);
                        gridMain.Children.Add(Control_DeleteUser);
                        break;
                }

                // // Create Control.
                ButtonsBeforeNextControl Control_Buttons = new ButtonsBeforeNextControl
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BeforeButton = AppResources.ButtonCancel,
                    BeforeCommand = _vm.CancelCommand,
                    NextCommand = _vm.SaveCommand
                };
                // // Add Binding on Visibility Control.
                Binding Binding_Visibility = new Binding();
                // The binding has no Source, so IsEnabled is read from the BindingContext the
                // button bar inherits once it is added to gridMain.
                Binding_Visibility.Path = "IsEnabled";
                Control_Buttons.SetBinding(IsVisibleProperty, Binding_Visibility);
                // The bar's commands stay CancelCommand and SaveCommand for every Id; this switch
                // changes only the label and color of the next button.
                switch (_vm.Id)
                {
                    case "4":
                        Control_Buttons.NextButton = AppResources.ButtonDelete;
                        // The color comes from the resource named "ColorNotAccept" rather than
                        // being fixed in code.
                        Control_Buttons.NextButtonColor = ResourceHelper.FindResource<Color>("ColorNotAccept");
                        break;
                    default:
                        Control_Buttons.NextButton = AppResources.ButtonSave;
                        break;
                }
                // The bar is placed in row 1, below the template, and its End vertical option
                // keeps it at the bottom of that row.
                Grid.SetRow(Control_Buttons, 1);
                Grid.SetColumn(Control_Buttons, 0);
                gridMain.Children.Add(Control_Buttons);
            }
            catch (System.Exception)
            {
                // Any exception from InitializeComponent or control creation lands here, so the
                // remaining steps are skipped and the page may be only partly built.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "12"));
            }
        }
    }
}
