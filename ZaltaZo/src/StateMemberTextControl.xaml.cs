/*
 * Shows a member's invitation state as an icon in a colored circle with a text label. Setting
 * State, directly or through a one-way binding, runs SetState, which maps the state string to an
 * icon, a fill color and localized text using the StateMemberTextAndColor constants.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZaltaZo.StateMemberTextAndColor;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StateMemberTextControl : ContentView
    {
        public StateMemberTextControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Xamarin.Forms runs the callback only when the value changes, so the default empty string
        /// keeps the look defined in XAML until a different state arrives.
        /// </summary>
        public static readonly BindableProperty StateProperty = BindableProperty.Create("State", typeof(string), typeof(StateMemberTextControl), "", BindingMode.OneWay, null, (b, o, n) => SetState(b, o, n));
        public string State
        {
            get => (string)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        static void SetState(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as StateMemberTextControl;
            if (control != null)
            {
                // A null state is shown as the doubt state.
                if (newValue == null)
                {
                    newValue = DOUBT_INVITATION;
                }
                switch (newValue.ToString())
                {
                    case DOUBT_INVITATION:
                        control.labelState.Text = DOUBT_INVITATION_ICON;
                        control.circleState.Fill = new SolidColorBrush(DOUBT_INVITATION_COLOR);
                        break;
                    case ACCEPT_INVITATION:
                        control.labelState.Text = ACCEPT_INVITATION_ICON;
                        control.circleState.Fill = new SolidColorBrush(ACCEPT_INVITATION_COLOR);
                        break;
                    case REJECT_INVITATION:
                        control.labelState.Text = REJECT_INVITATION_ICON;
                        control.circleState.Fill = new SolidColorBrush(REJECT_INVITATION_COLOR);
                        break;
                    // The waiting state uses the doubt icon with the wait color.
                    // GetStateMemberText has no case for it, so its text becomes empty.
                    case WAITING_ACCEPTED:
                        control.labelState.Text = DOUBT_INVITATION_ICON;
                        control.circleState.Fill = new SolidColorBrush(WAIT_INVITATION_COLOR);
                        break;
                    // Unknown states keep the previous icon and fill.
                    default:
                        break;
                }

                // This runs after the switch for every state, so the text is replaced even when
                // the icon and fill are not.
                control.labelTxt.Text = control.GetStateMemberText(newValue.ToString());
            }
        }

        /// <summary>
        /// Returns the localized answer for the three invitation states and an empty string for any
        /// other value.
        /// </summary>
        private string GetStateMemberText(string stateMemberMe)
        {
            var outText = string.Empty;
            switch (stateMemberMe)
            {
                case DOUBT_INVITATION:
                    return Resx.AppResources.MeetingAnswerIdontknow;
                
                case ACCEPT_INVITATION:
                    return Resx.AppResources.MeetingAnswerGo;
                
                case REJECT_INVITATION:
                    return Resx.AppResources.MeetingAnswerNo;
                default:
                    return string.Empty;
            }
        }
    }
}
