/*
 * A Xamarin.Forms view that shows a member's invitation state as an icon on a coloured circle, in
 * one of two sizes. The icon and fill come from two bindable properties, State and Accepted, and
 * each one's change callback redraws from its new value plus the other's current value, so
 * whichever changed last decides what is shown. SizeEnum separately resizes the grid, circle and
 * icon font. All three callbacks write to the named elements that InitializeComponent builds from
 * the XAML.
 */
using ZaltaZo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StateMemberControl : ContentView
    {
        /// <summary>
        /// Holds a string key that is compared against the StateMemberTextAndColor constants, and
        /// it defaults to "2".
        /// </summary>
        public static readonly BindableProperty StateProperty =
     BindableProperty.Create("State", typeof(string), typeof(StateMemberControl), "2", propertyChanged: SetState);
        /// <summary>
        /// Defaults to true, so a State change draws its normal icon until Accepted is set to
        /// false.
        /// </summary>
        public static readonly BindableProperty AcceptedProperty =
    BindableProperty.Create("Accepted", typeof(bool), typeof(StateMemberControl), true, propertyChanged: SetAccepted);
        /// <summary>
        /// Two-way binding, so a value set on the control is pushed back to the bound source.
        /// </summary>
        public static readonly BindableProperty SizeEnumProperty =
       BindableProperty.Create("SizeEnum", typeof(int), typeof(StateMemberControl), 2, BindingMode.TwoWay, propertyChanged: SetSizeEnum);

        public StateMemberControl()
        {
            // Must run before any property callback touches labelState, circleState or gridRB.
            InitializeComponent();
        }

        public string State
        {
            set { SetValue(StateProperty, value); }
            get { return (string)GetValue(StateProperty); }
        }
        public bool Accepted
        {
            set { SetValue(AcceptedProperty, value); }
            get { return (bool)GetValue(AcceptedProperty); }
        }
        static void SetState(BindableObject bindable, object oldValue, object newValue)
        {
            StateMemberControl control = (StateMemberControl)bindable;

            if (control != null)
            {
                // A null State is drawn the same as the doubt state.
                if (newValue == null)
                    newValue = StateMemberTextAndColor.DOUBT_INVITATION;

                // A value that matches no case leaves the label and fill as they were.
                switch (newValue.ToString())
                {
                    case StateMemberTextAndColor.DOUBT_INVITATION:
                        // The doubt state alone depends on Accepted: when it is false, the literal
                        // icon string is shown on the wait colour instead of the doubt colour.
                        if (control.Accepted)
                        {
                            control.labelState.Text = StateMemberTextAndColor.DOUBT_INVITATION_ICON;
                            control.circleState.Fill = new SolidColorBrush(StateMemberTextAndColor.DOUBT_INVITATION_COLOR);
                        }
                        else
                        {
                            control.labelState.Text = "\uf02c";
                            control.circleState.Fill = new SolidColorBrush(StateMemberTextAndColor.WAIT_INVITATION_COLOR);

                        }
                        break;
                    case StateMemberTextAndColor.ACCEPT_INVITATION:
                        control.labelState.Text = StateMemberTextAndColor.ACCEPT_INVITATION_ICON;
                        control.circleState.Fill = new SolidColorBrush(StateMemberTextAndColor.ACCEPT_INVITATION_COLOR);
                        break;
                    case StateMemberTextAndColor.REJECT_INVITATION:
                        control.labelState.Text = StateMemberTextAndColor.REJECT_INVITATION_ICON;
                        control.circleState.Fill = new SolidColorBrush(StateMemberTextAndColor.REJECT_INVITATION_COLOR);
                        break;
                    // The waiting state ignores Accepted and pairs the doubt icon with the wait
                    // colour.
                    case StateMemberTextAndColor.WAITING_ACCEPTED:
                        control.labelState.Text = StateMemberTextAndColor.DOUBT_INVITATION_ICON;
                        control.circleState.Fill = new SolidColorBrush(StateMemberTextAndColor.WAIT_INVITATION_COLOR);
                        break;
                }
            }
        }

        static void SetAccepted(BindableObject bindable, object oldValue, object newValue)

        {
            StateMemberControl control = (StateMemberControl)bindable;
            if (control != null)
            {
                // When Accepted becomes true, the three settled states are redrawn in their own
                // colours, while waiting and unmatched states keep their current look.
                if ((bool)newValue)
                {
                    {
                        switch (control.State)
                        {
                            case StateMemberTextAndColor.DOUBT_INVITATION:
                                control.labelState.Text = StateMemberTextAndColor.DOUBT_INVITATION_ICON;
                                control.circleState.Fill = new SolidColorBrush(StateMemberTextAndColor.DOUBT_INVITATION_COLOR);
                                break;
                            case StateMemberTextAndColor.ACCEPT_INVITATION:
                                control.labelState.Text = StateMemberTextAndColor.ACCEPT_INVITATION_ICON;
                                control.circleState.Fill = new SolidColorBrush(StateMemberTextAndColor.ACCEPT_INVITATION_COLOR);
                                break;
                            case StateMemberTextAndColor.REJECT_INVITATION:
                                control.labelState.Text = StateMemberTextAndColor.REJECT_INVITATION_ICON;
                                control.circleState.Fill = new SolidColorBrush(StateMemberTextAndColor.REJECT_INVITATION_COLOR);
                                break;
                        }

                    }
                }
                else
                {
                    // When Accepted becomes false, a waiting State keeps the doubt icon and any
                    // other State gets the literal icon string.
                    if (control.State == StateMemberTextAndColor.WAITING_ACCEPTED)
                        control.labelState.Text = StateMemberTextAndColor.DOUBT_INVITATION_ICON;
                    else
                        control.labelState.Text = "\uf02c";
                    // Whatever the State, the circle takes the wait colour while Accepted is
                    // false.
                    control.circleState.Fill = new SolidColorBrush(StateMemberTextAndColor.WAIT_INVITATION_COLOR);
                }
            }

        }

        public int SizeEnum
        {
            set { SetValue(SizeEnumProperty, value); }
            get { return (int)GetValue(SizeEnumProperty); }
        }

        /// <summary>
        /// Applies one of two fixed size presets to the grid, the circle and the icon font.
        /// </summary>
        static void SetSizeEnum(BindableObject bindable, object oldValue, object newValue)
        {
            StateMemberControl control = (StateMemberControl)bindable;

            if (control != null)
            {
                // Any value other than 1 or 2 leaves the previous sizes in place.
                switch ((int)newValue)
                {
                    // Preset 1 makes the grid and circle 20 by 20 with a font size of 16.
                    case 1:
                        control.gridRB.HeightRequest = 20;
                        control.gridRB.WidthRequest = 20;

                        control.circleState.HeightRequest = 20;
                        control.circleState.WidthRequest = 20;

                        control.labelState.FontSize = 16;
                        break;
                    // Preset 2 makes the grid and circle 25 by 25 with a font size of 22.
                    case 2:
                        control.gridRB.HeightRequest = 25;
                        control.gridRB.WidthRequest = 25;

                        control.circleState.HeightRequest = 25;
                        control.circleState.WidthRequest = 25;

                        control.labelState.FontSize = 22;
                        break;

                }
            }
        }

    }
}
