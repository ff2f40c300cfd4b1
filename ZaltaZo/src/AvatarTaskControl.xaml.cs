/*
 * A task avatar built on a Grid whose button finalizes the TaskObj in its BindingContext and then
 * marks the control checked. Finalizing goes through a TaskEditionViewModel created from the
 * task's KeyGroup. Setting IsChecked to true then runs CheckedChangedCommand with the same
 * BindingContext, so the command runs only after a finalize has completed. IconTask supplies the
 * button's text.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvatarTaskControl : Grid
    {
        public AvatarTaskControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// async void handler: exceptions are caught and written to debug output below; the control
        /// is checked only after FinalizeTask has returned.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If the BindingContext is not a TaskObj, the cast gives null and the click does
                // nothing; the eligibility check reads the task's own CanFinish, not this
                // control's CanFinish property.
                TaskObj taskWF = this.BindingContext as TaskObj;
                if (taskWF != null && taskWF.CanFinish)
                {
                    // A new view model is built on every click, keyed by the task's KeyGroup, and
                    // its Params object both approves and performs the finalize.
                    TaskEditionViewModel oParams = new TaskEditionViewModel(taskWF.KeyGroup, false, false, false);
                    if (oParams.Params.CanFinalize())
                    {
                        // IsChecked is set only after FinalizeTask returns, so CheckedChangedCommand
                        // does not fire if finalizing throws; setting it again while already
                        // true raises no change and does not re-run the command.
                        await oParams.Params.FinalizeTask(1, false, string.Empty, string.Empty);
                        this.IsChecked = true;

                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }



        /// <summary>
        /// TwoWay binding means the true value set after a finalize is written back to the bound
        /// source as well as triggering SetChecked.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked),
           typeof(bool), typeof(AvatarTaskControl), false, defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: SetChecked);

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        private static void SetChecked(BindableObject bindable, object oldValue, object newValue)
        {
            var avatarTask = (AvatarTaskControl)bindable;
            // Only a change to true runs the command, so unchecking, whether from code or from the
            // bound source, never runs it.
            if ((avatarTask != null) && (avatarTask.CheckedChangedCommand != null) && ((bool)newValue))
            {
                // The command receives the BindingContext, which after a click is the TaskObj that
                // was just finalized.
                avatarTask.CheckedChangedCommand.Execute(avatarTask.BindingContext);
            }
        }

        public static readonly BindableProperty CheckedChangedCommandProperty = BindableProperty.Create(nameof(CheckedChangedCommand),
                typeof(ICommand), typeof(AvatarTaskControl), null, defaultBindingMode: BindingMode.OneWay);

        public ICommand CheckedChangedCommand
        {
            get { return (ICommand)GetValue(CheckedChangedCommandProperty); }
            set { SetValue(CheckedChangedCommandProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the property reads as finishable until a binding or caller sets it
        /// otherwise.
        /// </summary>
        public static readonly BindableProperty CanFinishProperty = BindableProperty.Create(nameof(CanFinish), typeof(bool),
            typeof(AvatarTaskControl), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

        public bool CanFinish
        {
            get { return (bool)GetValue(CanFinishProperty); }
            set { SetValue(CanFinishProperty, value); }
        }

        public static readonly BindableProperty IconTaskProperty = BindableProperty.Create(nameof(IconTask), typeof(string),
            typeof(AvatarTaskControl), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetIconTask);

        public string IconTask
        {
            get { return (string)GetValue(IconTaskProperty); }
            set { SetValue(IconTaskProperty, value); }
        }

        private static void SetIconTask(BindableObject bindable, object oldValue, object newValue)
        {
            var avatarTask = (AvatarTaskControl)bindable;
            if (avatarTask != null)
            {
                // A null IconTask clears the button text, because the null-conditional call yields
                // null.
                avatarTask.butCheck.Text = newValue?.ToString();
            }
        }

    }
}
