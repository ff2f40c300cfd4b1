/*
 * Shows one sub-task row and lets a tap toggle its checked state. When the binding context becomes
 * a TaskObjSubTask, the view stores it and picks which controls to show from TypeInterface. A tap
 * flips IsChecked, syncs the check visuals and passes the sub-task to CheckedChangedCommand. Entry
 * focus changes recolor a box from application resources.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubTaskTemplate : ContentView
    {
        /// <summary>
        /// Set only in OnBindingContextChanged; the tap handler relies on it being set.
        /// </summary>
        TaskObjSubTask _vm;
        public static readonly BindableProperty CheckedChangedCommandProperty = BindableProperty.Create(nameof(CheckedChangedCommand), typeof(ICommand), typeof(SubTaskTemplate));

        public ICommand CheckedChangedCommand
        {
            get => (ICommand)GetValue(CheckedChangedCommandProperty);
            set { SetValue(CheckedChangedCommandProperty, value); }
        }

        public SubTaskTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The type is matched by name, so any other context is ignored and _vm keeps its
            // earlier value.
            if (BindingContext != null && BindingContext.GetType().Name == "TaskObjSubTask")
            {
                _vm = (TaskObjSubTask)BindingContext;

                // Types 1 and 2 show the grid. Type 3 shows the label, with a fixed glyph when
                // checked and empty text otherwise. Other values leave visibility unchanged.
                switch (_vm.TypeInterface)
                {
                    case 1:
                        gridRB.IsVisible = true;
                        labelCheck.IsVisible = false;
                        break;
                    case 2:
                        gridRB.IsVisible = true;
                        labelCheck.IsVisible = false;
                        break;
                    case 3:
                        gridRB.IsVisible = false;
                        labelCheck.IsVisible = true;
                        if (_vm.IsChecked)
                        {
                            labelCheck.Text = "\uF12C";
                        }
                        else
                        {
                            labelCheck.Text = string.Empty;
                        }
                        break;
                    default:
                        break;
                }

                checkLabel.IsVisible = _vm.IsChecked;
                check.IsVisible = _vm.IsChecked;
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            _vm.IsChecked = !_vm.IsChecked;

            // The visuals still show the old state, so this is true whenever they were in sync;
            // the command then receives the sub-task with its new value.
            if (check.IsVisible != _vm.IsChecked)
            {

                checkLabel.IsVisible = _vm.IsChecked;
                check.IsVisible = _vm.IsChecked;

                if (CheckedChangedCommand != null)
                {
                    CheckedChangedCommand.Execute(_vm);
                }
            }
        }

        void entryField_Focused(object sender, FocusEventArgs e)
        {
            // Both resource keys must exist, because the resource indexer throws on a missing key.
            if (e.IsFocused)
                boxField.BackgroundColor = (Color)Application.Current.Resources["ColorTask"];
            else
                boxField.BackgroundColor = (Color)Application.Current.Resources["Gray10"];
        }
    }
}
