/*
 * A reusable input view that puts an editable entry, a read-only label, a colored underline box
 * and a check label behind bindable properties. Each property-changed callback pushes the new
 * value into the named child controls. The entry's TextChanged handler writes typed text back into
 * TextField, so data flows both ways. Focus changes recolor the box and show the check label,
 * whose tap unfocuses the entry and runs CheckCommand. In read-only mode tapping the label hands
 * its text to AppShellViewModel and navigates to FolderItemTextPage.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldEditor2Control : ContentView
    {

        public ViewFieldEditor2Control()
        {
            // Named children such as entryField, labelEntryField and boxField are assigned by this
            // generated call, and every callback below dereferences them.
            InitializeComponent();
        }

        /// <summary>
        /// TwoWay by default, so a binding on TextField receives the edits that
        /// entryField_TextChanged pushes back without the consumer asking for TwoWay.
        /// </summary>
        public static readonly BindableProperty TextFieldProperty =
           BindableProperty.Create(nameof(TextField),
           typeof(string),
           typeof(ViewFieldEditor2Control),
           string.Empty,
           BindingMode.TwoWay, null, SetTextField);

        public string TextField
        {
            get => (string)GetValue(TextFieldProperty);
            set => SetValue(TextFieldProperty, value);
        }

        /// <summary>
        /// Writes the value into both the entry and the label, so toggling IsReadOnly shows the
        /// same text either way; a null value gives null text. When the change came from typing,
        /// the entry already holds this text, so setting it again raises no further TextChanged and
        /// the round trip ends here.
        /// </summary>
        static void SetTextField(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldEditor2Control control = (ViewFieldEditor2Control)bindable;
            if (control != null)
            {
                control.entryField.Text = newValue?.ToString();
                control.labelEntryField.Text = newValue?.ToString();
			}
        }

        /// <summary>
        /// The default is looked up from app resources once, when the property is created, and
        /// there is no callback; the value is only read when the entry loses focus.
        /// </summary>
        public static readonly BindableProperty ColorUnfocusedProperty =
          BindableProperty.Create(nameof(ColorUnfocused),
          typeof(Color),
          typeof(ViewFieldEditor2Control),
          ResourceHelper.FindResource<Color>("Gray10"),
          BindingMode.OneWay);

        static void SetColorFocused(BindableObject bindable, object oldValue, object newValue)
        {
        }

        public Color ColorUnfocused
        {
            get => (Color)GetValue(ColorUnfocusedProperty);
            set => SetValue(ColorUnfocusedProperty, value);
        }

        /// <summary>
        /// This value is read only when the entry gains focus, and its callback does nothing. A
        /// change made while the entry is focused shows at the next focus change.
        /// </summary>
        public static readonly BindableProperty ColorFocusedProperty =
        BindableProperty.Create(nameof(ColorFocused),
        typeof(Color),
        typeof(ViewFieldEditor2Control),
        ResourceHelper.FindResource<Color>("AccentColor"),
        BindingMode.OneWay, null, SetColorFocused);

        public Color ColorFocused
        {
            get => (Color)GetValue(ColorFocusedProperty);
            set => SetValue(ColorFocusedProperty, value);
        }

        /// <summary>
        /// Defaults to the localized placeholder string, and SetIsReadOnly restores it when leaving
        /// read-only mode.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty =
          BindableProperty.Create(nameof(Placeholder),
          typeof(string),
          typeof(ViewFieldEditor2Control),
          Resx.AppResources.FieldEntryPlaceholder,
          BindingMode.OneWay, null, SetFieldPlaceholder);

        static void SetFieldPlaceholder(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldEditor2Control control = (ViewFieldEditor2Control)bindable;
            if (control != null)
            {
                control.entryField.Placeholder = newValue?.ToString();
            }
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public static readonly BindableProperty KeyboardProperty =
         BindableProperty.Create(nameof(Keyboard),
         typeof(Keyboard),
         typeof(ViewFieldEditor2Control),
         Keyboard.Default,
         BindingMode.OneWay, null, SetFieldKeyboard);

        /// <summary>
        /// Applies the keyboard and then attaches a validation behavior. Email gets
        /// EmailValidationBehavior and Numeric gets NumericValidationBehavior; any other keyboard
        /// adds none.
        /// </summary>
        static void SetFieldKeyboard(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldEditor2Control control = (ViewFieldEditor2Control)bindable;
            if (control != null)
            {
                control.entryField.Keyboard = (Keyboard)newValue;
                if (control.entryField.Keyboard == Keyboard.Email)
                {
                    control.entryField.Behaviors.Add(new EmailValidationBehavior());
                }else if (control.entryField.Keyboard == Keyboard.Numeric)
                {
                    control.entryField.Behaviors.Add(new NumericValidationBehavior());
                }
            }
        }

        /// <summary>
        /// Lets callers attach further behaviors to the inner entry, next to any added by
        /// SetFieldKeyboard.
        /// </summary>
        public void AddBehavior(Behavior behavior)
        {
            entryField.Behaviors.Add(behavior);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public static readonly BindableProperty TextTransformProperty =
         BindableProperty.Create(nameof(TextTransform),
         typeof(TextTransform),
         typeof(ViewFieldEditor2Control),
         TextTransform.None,
         BindingMode.OneWay, null, SetFieldTextTransform);

        static void SetFieldTextTransform(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldEditor2Control control = (ViewFieldEditor2Control)bindable;
            if (control != null)
            {
                control.entryField.TextTransform = (TextTransform)newValue;
            }
        }

        public TextTransform TextTransform
        {
            get => (TextTransform)GetValue(TextTransformProperty);
            set => SetValue(TextTransformProperty, value);
        }

        /// <summary>
        /// One handler serves both focus directions, and e.IsFocused picks the branch; the check
        /// label is visible only while the entry is focused.
        /// </summary>
        private void entryField_Focused(object sender, FocusEventArgs e)
		{
            if (e.IsFocused)
            {
                boxField.BackgroundColor = ColorFocused;
                labelCheck.IsVisible = true;
            }
            else
            {
                boxField.BackgroundColor = ColorUnfocused;
                labelCheck.IsVisible = false;
            }
        }

        /// <summary>
        /// Every keystroke goes into TextField, which updates the bound source and, through
        /// SetTextField, mirrors the text into the read-only label.
        /// </summary>
        private void entryField_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextField = e.NewTextValue;
        }

        public static readonly BindableProperty FieldShortProperty =
          BindableProperty.Create(nameof(FieldShort),
          typeof(bool),
          typeof(ViewFieldEditor2Control),
          false,
          BindingMode.OneWay, null, SetFieldShort);

        /// <summary>
        /// True gives zero margin, keeping the underline inside the view. False sets -20 left and
        /// right, stretching the underline 20 units past each side. The callback runs only on
        /// change, so the -20 branch is reached when FieldShort goes from true back to false.
        /// </summary>
        static void SetFieldShort(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldEditor2Control control = (ViewFieldEditor2Control)bindable;
            if (control != null)
            {
                if ((bool)newValue)
                {
                    control.boxField.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    control.boxField.Margin = new Thickness(-20, 0, -20, 0);
                }
            }
        }

        public bool FieldShort
        {
            get => (bool)GetValue(FieldShortProperty);
            set => SetValue(FieldShortProperty, value);
        }

        public static readonly BindableProperty IsReadOnlyProperty =
         BindableProperty.Create(nameof(IsReadOnly),
         typeof(bool),
         typeof(ViewFieldEditor2Control),
         false,
         BindingMode.OneWay, null, SetIsReadOnly);

        /// <summary>
        /// Read-only hides the entry and clears its placeholder, then shows the label that
        /// SetTextField keeps in sync. Leaving read-only shows the entry again and restores the
        /// current Placeholder value.
        /// </summary>
        static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldEditor2Control control = (ViewFieldEditor2Control)bindable;
            if (control != null)
            {
                if ((bool)newValue)
                {
                    control.entryField.IsVisible = false;
                    control.entryField.Placeholder = String.Empty;
                    control.labelEntryField.IsVisible = true;
				}
                else
                {
                    control.entryField.IsVisible = true;
                    control.entryField.Placeholder = control.Placeholder;
                    control.labelEntryField.IsVisible = false;
				}
            }
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Unfocusing first lets entryField_Focused hide the check label and apply ColorUnfocused
        /// before the command runs. The command gets a null parameter, and with no command bound
        /// the tap only unfocuses.
        /// </summary>
        private void TapGestureRecognizer_Tapped2(object sender, EventArgs e)
        {
            entryField.Unfocus();
            if(CheckCommand != null)
                CheckCommand.Execute(null);
        }

        public static readonly BindableProperty CheckCommandProperty =
         BindableProperty.Create(nameof(CheckCommand), typeof(ICommand), typeof(ViewFieldEditor2Control), null, BindingMode.OneWay);

        public ICommand CheckCommand
        {
            get => (ICommand)GetValue(CheckCommandProperty);
            set => SetValue(CheckCommandProperty, value);
        }

        /// <summary>
        /// Acts only while the label is visible, meaning read-only mode. The flag and the
        /// FolderItem carrying the label text are stored through AppShellViewModel's static setters
        /// before navigation starts, so they are already in place when the route is pushed.
        /// </summary>
        private async void LabelEntryTapped(object sender, EventArgs e)
		{
            if (labelEntryField.IsVisible)
            {
                AppShellViewModel.SetParameterBool(true);
                AppShellViewModel.SetParameterObject(new FolderItem()
                {
                    TypeItem = FolderItemEnum.GetFolderItemTextId(),
                    ItemSource = labelEntryField.Text
                });
                await Shell.Current.GoToAsync(nameof(FolderItemTextPage));
            }
        }
	}
}
