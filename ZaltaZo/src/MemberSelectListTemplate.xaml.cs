/*
 * A list cell for a group member, in which a bindable flag sets whether the card grid's third
 * column is shown and a tap runs the member's view command.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberSelectListTemplate : ContentView
    {

        /// <summary>
        /// Changes call SetFieldWithChecked; the default of true does not, so the column width set
        /// by the XAML stays until the value changes.
        /// </summary>
        public static readonly BindableProperty WithCheckedProperty
            = BindableProperty.Create(
                nameof(WithChecked),
                typeof(bool),
                typeof(MemberSelectListTemplate),
                true,
                propertyChanged: SetFieldWithChecked);

        private static void SetFieldWithChecked(BindableObject bindable, object oldValue, object newValue)
        {
            var cellLayout = bindable as MemberSelectListTemplate;
            if (cellLayout!=null)
            {
                // True gives column index 2 a fixed width of 40; false sets it to 0, which hides
                // the column while keeping the grid's column positions.
                if ((bool)newValue)
                {
                    cellLayout.gridCard.ColumnDefinitions[2].Width = new GridLength(40);
                }
                else
                {
                    cellLayout.gridCard.ColumnDefinitions[2].Width = new GridLength(0);
                }
            }
        }

        public bool WithChecked
        {
            get { return (bool)GetValue(WithCheckedProperty); }
            set { SetValue(WithCheckedProperty, value); }
        }

        public MemberSelectListTemplate()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // This direct cast throws if the context is another type, while a null context reaches
            // the null check.
            var member = (GroupMember)this.BindingContext;
            if (member != null && member.Member.ViewCommand != null)
            {
                // The inner Member is passed to the command, not the GroupMember wrapper.
                member.Member.ViewCommand.Execute(member.Member);
                return;
            }
        }
    }
}
