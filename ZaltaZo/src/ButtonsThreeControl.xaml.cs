/*
 * Wraps three buttons and the grid that holds them, all declared in the companion XAML, in a
 * reusable view. Each button's caption, command and visibility, plus the grid margin, are exposed
 * as bindable properties. Consumers set or bind the public wrapper properties. Each wrapper reads
 * or writes its BindableProperty, and that property's propertyChanged callback copies the new
 * value onto the matching child control. State lives only in the bindable property store and the
 * child controls; nothing is computed.
 */
using ZaltaZo.Resx;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonsThreeControl : ContentView
    {

        
        /// <summary>
        /// InitializeComponent creates acceptButton, rejectButton, doubtButton and gridButtons from
        /// the XAML. Every propertyChanged callback below dereferences one of these fields, so it
        /// relies on InitializeComponent having already run on the instance being changed.
        /// </summary>
        public ButtonsThreeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The caption wrappers go only through GetValue and SetValue. A value assigned here and a
        /// value arriving through a binding therefore take the same path, and both reach the button
        /// through the property's callback.
        /// </summary>
        public string AcceptButton
        {
            get => (string)GetValue(AcceptButtonProperty);
            set => SetValue(AcceptButtonProperty, value);
        }

        public string RejectButton
        {
            get => (string)GetValue(RejectButtonProperty);
            set => SetValue(RejectButtonProperty, value);
        }

        public string DoubtButton
        {
            get => (string)GetValue(DoubtButtonProperty);
            set => SetValue(DoubtButtonProperty, value);
        }

        /// <summary>
        /// Margin of the grid that holds the buttons. Thickness is a struct, so the getter's cast
        /// unboxes and never yields null.
        /// </summary>
        public Thickness MarginGrid
        {
            get => (Thickness)GetValue(MarginGridProperty);
            set => SetValue(MarginGridProperty, value);
        }

        /// <summary>
        /// Commands are handed straight to the child buttons, so each button's click handling and
        /// enabled state come from the bound ICommand. A null command leaves the button with no
        /// command.
        /// </summary>
        public ICommand AcceptCommand
        {
            get => (ICommand)GetValue(AcceptCommandProperty);
            set => SetValue(AcceptCommandProperty, value);
        }

        public ICommand DoubtCommand
        {
            get => (ICommand)GetValue(DoubtCommandProperty);
            set => SetValue(DoubtCommandProperty, value);
        }

        public ICommand RejectCommand
        {
            get => (ICommand)GetValue(RejectCommandProperty);
            set => SetValue(RejectCommandProperty, value);
        }

        /// <summary>
        /// The visibility flags default to true, so all three buttons show unless a consumer sets
        /// one to false.
        /// </summary>
        public bool AcceptIsVisible
        {
            get => (bool)GetValue(AcceptIsVisibleProperty);
            set => SetValue(AcceptIsVisibleProperty, value);
        }

        public bool DoubtIsVisible
        {
            get => (bool)GetValue(DoubtIsVisibleProperty);
            set => SetValue(DoubtIsVisibleProperty, value);
        }

        public bool RejectIsVisible
        {
            get => (bool)GetValue(RejectIsVisibleProperty);
            set => SetValue(RejectIsVisibleProperty, value);
        }



        /// <summary>
        /// The default caption is the localized AppResources string. Xamarin.Forms runs
        /// propertyChanged only when a value different from the current one is set, so this
        /// callback never copies the default itself to acceptButton.Text. The button shows its XAML
        /// text until a value is assigned. BindingMode.TwoWay makes any binding without an explicit
        /// mode also write changes back to its source. The same two rules hold for every property
        /// below.
        /// </summary>
        public static BindableProperty AcceptButtonProperty =
            BindableProperty.Create("AcceptButton", typeof(string), typeof(ButtonsThreeControl), AppResources.ButtonAccept, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // The pattern check gives typed access to the private named children and skips
                    // the assignment for any other bindable type.
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.acceptButton.Text = (string)newValue;
                    }
                });

        public static BindableProperty RejectButtonProperty =
            BindableProperty.Create("RejectButton", typeof(string), typeof(ButtonsThreeControl), AppResources.ButtonReject, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.rejectButton.Text = (string)newValue;
                    }
                });

        public static BindableProperty DoubtButtonProperty =
            BindableProperty.Create("DoubtButton", typeof(string), typeof(ButtonsThreeControl), AppResources.ButtonDoubt, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.doubtButton.Text = (string)newValue;
                    }
                });

        /// <summary>
        /// The default is 20 above and 20 below with no side margin; as with the captions, only a
        /// later, different value reaches gridButtons.Margin. Example: setting MarginGrid to new
        /// Thickness(10) gives the grid a margin of 10 on all four sides.
        /// </summary>
        public static BindableProperty MarginGridProperty =
            BindableProperty.Create("MarginGrid", typeof(Thickness), typeof(ButtonsThreeControl), new Thickness(0, 20, 0, 20), BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.gridButtons.Margin = (Thickness)newValue;
                    }
                });


        /// <summary>
        /// The default is null, so the button has no command until one is bound or set.
        /// </summary>
        public static readonly BindableProperty AcceptCommandProperty =
            BindableProperty.Create("AcceptCommand", typeof(ICommand), typeof(ButtonsThreeControl), default(ICommand), BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.acceptButton.Command = (ICommand)newValue;
                    }
                });

        public static readonly BindableProperty DoubtCommandProperty =
            BindableProperty.Create("DoubtCommand", typeof(ICommand), typeof(ButtonsThreeControl), default(ICommand), BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.doubtButton.Command = (ICommand)newValue;
                    }
                });

        public static readonly BindableProperty RejectCommandProperty =
            BindableProperty.Create("RejectCommand", typeof(ICommand), typeof(ButtonsThreeControl), default(ICommand), BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.rejectButton.Command = (ICommand)newValue;
                    }
                });


        /// <summary>
        /// Unboxing newValue to bool relies on the property being declared with type bool, so the
        /// store passes only bool values to this callback.
        /// </summary>
        public static readonly BindableProperty AcceptIsVisibleProperty =
            BindableProperty.Create("AcceptIsVisible", typeof(bool), typeof(ButtonsThreeControl), true, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.acceptButton.IsVisible = (bool)newValue;
                    }
                });

        public static readonly BindableProperty DoubtIsVisibleProperty =
            BindableProperty.Create("DoubtIsVisible", typeof(bool), typeof(ButtonsThreeControl), true, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.doubtButton.IsVisible = (bool)newValue;
                    }
                });

        public static readonly BindableProperty RejectIsVisibleProperty =
            BindableProperty.Create("RejectIsVisible", typeof(bool), typeof(ButtonsThreeControl), true, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is ButtonsThreeControl control)
                    {
                        control.rejectButton.IsVisible = (bool)newValue;
                    }
                });


    }
}
