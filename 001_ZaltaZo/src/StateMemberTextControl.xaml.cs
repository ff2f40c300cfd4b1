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
        /// The change callback runs only when the value actually changes, so the icon and colour
        /// set in XAML stay shown until a code is bound.
        /// </summary>
        public static readonly BindableProperty StateProperty = BindableProperty.Create("State", typeof(string), typeof(StateMemberTextControl), "", BindingMode.OneWay, null, (b, o, n) => SetState(b, o, n));
        public string State
        {
            get => (string)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        static void SetState(BindableObject bindable, object oldValue, object newValue)
        {
            // The property callback is static, so the instance is recovered from the bindable.
            var control = bindable as StateMemberTextControl;
            if (control != null)
            {
                if (newValue == null)
                {
                    // A null code is treated as "1", so it gets the undecided icon, colour and
                    // text.
                    newValue = "1";
                }
                switch (newValue.ToString())
                {
                    // 1
                    case "1":
                        control.labelState.Text = "\uF2D6";
                        control.circleState.Fill = new SolidColorBrush(DOUBT_INVITATION_COLOR);
                        break;
                    //2
                    case "2":
                        control.labelState.Text = "\uF12C";
                        control.circleState.Fill = new SolidColorBrush(ACCEPT_INVITATION_COLOR);
                        break;
                    // 3
                    case "3":
                        control.labelState.Text = "\uF156";
                        control.circleState.Fill = new SolidColorBrush(REJECT_INVITATION_COLOR);
                        break;
                    // 4
                    case "4":
                        control.labelState.Text = "\uF2D6";
                        control.circleState.Fill = new SolidColorBrush(WAIT_INVITATION_COLOR);
                        break;
                    // An unknown code leaves the previous icon and fill in place.
                    default:
                        break;
                }

                // This runs for every code, unknown ones included, so their text is always
                // replaced with an empty string.
                control.labelTxt.Text = control.GetStateMemberText(newValue.ToString());
            }
        }

        /// <summary>
        /// Maps a state code to its localized answer text, or to an empty string for any other
        /// code.
        /// </summary>
        private string GetStateMemberText(string stateMemberMe)
        {
            var outText = string.Empty;
            switch (stateMemberMe)
            {
                // 1
                case "1":
                    return Resx.AppResources.MeetingAnswerIdontknow;
                
                //2
                case "2":
                    return Resx.AppResources.MeetingAnswerGo;
                
                // 3
                case "3":
                    return Resx.AppResources.MeetingAnswerNo;
                default:
                    return string.Empty;
            }
        }
    }
}
