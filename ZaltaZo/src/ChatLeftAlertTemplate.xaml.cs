/*
 * A chat alert view whose bindable BodyFontSize, defaulting to DataService.ChatSizeFont, is copied
 * onto the labelBody label's font size each time the property changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLeftAlertTemplate : ContentView
    {
        public ChatLeftAlertTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Declaring the size as a BindableProperty lets XAML styles or bindings drive it, and the
        /// change callback keeps the label in step.
        /// </summary>
        public static readonly BindableProperty BodyFontSizeProperty =
           BindableProperty.Create(propertyName: "BodyFontSize",
                                   returnType: typeof(double),
                                   declaringType: typeof(ChatLeftAlertTemplate),
                                   defaultValue: DataService.ChatSizeFont,
                                   propertyChanged:(bindable,oldValue,newValue) =>
                                   {
                                       var control = (ChatLeftAlertTemplate)bindable;
                                       // The cast holds because returnType is double, so only
                                       // double values reach here.
                                       control.labelBody.FontSize = (double)newValue;
                                   });
        public double BodyFontSize
        {
            get { return (double)GetValue(BodyFontSizeProperty); }
            set
            {
                // The setter goes through SetValue so the change callback runs and updates the
                // label.
                SetValue(BodyFontSizeProperty, value);
            }
        }
    }
}
