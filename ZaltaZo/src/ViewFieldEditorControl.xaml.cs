/*
 * A Xamarin.Forms content view that shows a titled text field with an underline box, an editable
 * Entry (entryField), a read-only Label copy of its text (labelEntryField) and a check label. Each
 * bindable property pushes its new value into the named XAML children through its propertyChanged
 * callback. TextField is two-way: the callback writes the value into both the Entry and the Label,
 * and entryField_TextChanged writes user edits back into it. IsReadOnly switches which of the two
 * is visible. In read-only mode, tapping the label hands its text to AppShellViewModel and
 * navigates to a text page.
 */
using System;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
     [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldEditorControl : ContentView
    {
        #region Properties
        /// <summary>
        /// Xamarin.Forms runs propertyChanged callbacks only when a value actually changes, so the
        /// "Title: " default never reaches labelTitleField. The label keeps its XAML text until
        /// TitleField is set, and the same holds for the other defaults in this class.
        /// </summary>
        public static readonly BindableProperty TitleFieldProperty = BindableProperty.
            Create(nameof(TitleField),
                   typeof(string),
                   typeof(ViewFieldEditorControl),
                   "Title: ",
                   BindingMode.OneWay, propertyChanged: SetTitleField);
        public string TitleField
        {
            get { return (string)GetValue(TitleFieldProperty); }
            set { SetValue(TitleFieldProperty, value); }
        }
        private static void SetTitleField(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEditorControl ctrl)
            {
                // A null or empty title clears the label. Any other value gets a colon appended,
                // so "Name" is shown as "Name:".
                if (string.IsNullOrEmpty(newValue?.ToString()))
                {
                    ctrl.labelTitleField.Text = string.Empty;
                }
                else
                    ctrl.labelTitleField.Text = newValue.ToString() + ":";
            }
        }

        /// <summary>
        /// TwoWay lets the binding source receive what the user types, because
        /// entryField_TextChanged writes each edit back into this property.
        /// </summary>
        public static readonly BindableProperty TextFieldProperty = BindableProperty.
            Create(nameof(TextField),
                   typeof(string),
                   typeof(ViewFieldEditorControl),
                   string.Empty,
                   BindingMode.TwoWay, propertyChanged: SetTextField);
        public string TextField
        {
            get { return (string)GetValue(TextFieldProperty); }
            set { SetValue(TextFieldProperty, value); }
        }
        private static void SetTextField(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEditorControl ctrl)
            {
                // Setting the Entry's text can raise TextChanged, which writes the same string
                // back into TextField. The echo stops there, because an unchanged value raises no
                // further propertyChanged.
                ctrl.entryField.Text = newValue?.ToString();
                // The label copy keeps the text current for read-only mode, where only
                // labelEntryField is visible.
                ctrl.labelEntryField.Text = newValue?.ToString();
            }
        }

        /// <summary>
        /// This property has no callback. Its value is only read in entryField_Focused when the
        /// entry loses focus. The default is looked up in the resources once, when the static
        /// fields are initialized.
        /// </summary>
        public static readonly BindableProperty ColorUnfocusedProperty = BindableProperty.Create(nameof(ColorUnfocused),
                   typeof(Color),
                   typeof(ViewFieldEditorControl), ResourceHelper.FindResource<Color>("Gray10"), BindingMode.OneWay);
        public Color ColorUnfocused
        {
            get { return (Color)GetValue(ColorUnfocusedProperty); }
            set { SetValue(ColorUnfocusedProperty, value); }
        }

        public static readonly BindableProperty ColorFocusedProperty = BindableProperty.Create(nameof(ColorFocused),
                   typeof(Color),
                   typeof(ViewFieldEditorControl), ResourceHelper.FindResource<Color>("AccentColor"), BindingMode.OneWay, propertyChanged: SetColorFocused);
        /// <summary>
        /// A new ColorFocused recolors the title label at once. The underline box takes this color
        /// only on the next focus event.
        /// </summary>
        private static void SetColorFocused(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEditorControl entry)
            {
                entry.labelTitleField.TextColor = (Color)newValue;
            }
        }
        public Color ColorFocused
        {
            get { return (Color)GetValue(ColorFocusedProperty); }
            set { SetValue(ColorFocusedProperty, value); }
        }
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.
           Create(nameof(Placeholder),
                  typeof(string),
                  typeof(ViewFieldEditorControl),
                  AppResources.FieldEntryPlaceholder, BindingMode.OneWay, propertyChanged: SetFieldPlaceholder);

        /// <summary>
        /// SetIsReadOnly also writes Placeholder back into the Entry when leaving read-only mode,
        /// so a placeholder set while read-only is still shown later.
        /// </summary>
        private static void SetFieldPlaceholder(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEditorControl ctrl)
            {
                ctrl.entryField.Placeholder = (string)newValue?.ToString();
            }
        }
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public static readonly BindableProperty KeyboardProperty = BindableProperty.
          Create(nameof(Keyboard),
                 typeof(Keyboard),
                 typeof(ViewFieldEditorControl),
                 Keyboard.Default, BindingMode.OneWay, propertyChanged: SetFieldKeyboard);
        /// <summary>
        /// Only Email and Numeric attach a validation behavior, and this callback only adds
        /// behaviors, never removes them. Switching from Email to Numeric therefore leaves both
        /// behaviors attached to entryField.
        /// </summary>
        private static void SetFieldKeyboard(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEditorControl ctrl)
            {
                ctrl.entryField.Keyboard = (Keyboard)newValue;
                if (ctrl.entryField.Keyboard == Keyboard.Email)
                    ctrl.entryField.Behaviors.Add(new EmailValidationBehavior());
                else if (ctrl.entryField.Keyboard == Keyboard.Numeric)
                    ctrl.entryField.Behaviors.Add(new NumericValidationBehavior());
            }
        }
        /// <summary>
        /// Lets callers attach further behaviors to the inner Entry, which is not otherwise
        /// exposed.
        /// </summary>
        public void AddBehavior(Behavior behavior)
        {
            this.entryField.Behaviors.Add(behavior);
        }
        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }
        public static readonly BindableProperty TextTransformProperty = BindableProperty.
        Create(nameof(TextTransform),
               typeof(TextTransform),
               typeof(ViewFieldEditorControl),
               TextTransform.None, BindingMode.OneWay, propertyChanged: SetFieldTextTransform);
        private static void SetFieldTextTransform(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEditorControl ctrl)
            {
                ctrl.entryField.TextTransform = (TextTransform)newValue;
            }
        }
        public TextTransform TextTransform
        {
            get { return (TextTransform)GetValue(TextTransformProperty); }
            set { SetValue(TextTransformProperty, value); }
        }

        /// <summary>
        /// Handles both gaining and losing focus, told apart by e.IsFocused. While focused, the box
        /// takes ColorFocused and labelCheck is shown; on blur, the box returns to ColorUnfocused
        /// and labelCheck is hidden.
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
        /// Keeps TextField, and through TwoWay binding the source, in step with every keystroke.
        /// The TextField callback then also updates labelEntryField.
        /// </summary>
        private void entryField_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.TextField = e.NewTextValue;
        }

        public static readonly BindableProperty FieldShortProperty = BindableProperty.
           Create(nameof(FieldShort),
                  typeof(bool),
                  typeof(ViewFieldEditorControl),
                  false, BindingMode.OneWay, propertyChanged: SetFieldShort);
        /// <summary>
        /// True sets a zero margin. False sets -20 on the left and right, so the box extends 20
        /// units past each side of its slot.
        /// </summary>
        private static void SetFieldShort(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEditorControl ctrl)
            {
                if ((bool)newValue)
                {
                    ctrl.boxField.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                    ctrl.boxField.Margin = new Thickness(-20, 0, -20, 0);
            }
        }
        public bool FieldShort
        {
            get { return (bool)GetValue(FieldShortProperty); }
            set { SetValue(FieldShortProperty, value); }
        }

       
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.
           Create(nameof(IsReadOnly),
                  typeof(bool),
                  typeof(ViewFieldEditorControl),
                  false, BindingMode.OneWay, propertyChanged: SetIsReadOnly);
        /// <summary>
        /// Read-only mode hides the Entry, clears its placeholder and shows the label copy of the
        /// text. Leaving it shows the Entry again, restores the Placeholder property's value and
        /// hides the label.
        /// </summary>
        private static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEditorControl ctrl)
            {
                if ((bool)newValue)
                {
                    ctrl.entryField.IsVisible = false;
                    ctrl.entryField.Placeholder = string.Empty;
                    ctrl.labelEntryField.IsVisible = true;
                }
                else
                {
                    ctrl.entryField.IsVisible = true;
                    ctrl.entryField.Placeholder = ctrl.Placeholder;
                    ctrl.labelEntryField.IsVisible = false;
                }
            }
        }
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Has no callback. It is only read when TapGestureRecognizer_Tapped2 runs.
        /// </summary>
        public static readonly BindableProperty CheckCommandProperty = BindableProperty.Create
        (propertyName: nameof(CheckCommand),
                       returnType: typeof(ICommand),
                       declaringType: typeof(ViewFieldEditorControl),
                       defaultValue: default(ICommand));
        public ICommand CheckCommand
        {
            get => (ICommand)GetValue(CheckCommandProperty);
            set => SetValue(CheckCommandProperty, value);
        }
        #endregion
        public ViewFieldEditorControl()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Unfocusing first triggers entryField_Focused with IsFocused false, which hides
        /// labelCheck and resets the box color before the command runs. The command is executed
        /// with a null parameter and is skipped when unset.
        /// </summary>
        private void TapGestureRecognizer_Tapped2(object sender, EventArgs e)
        {
            this.entryField.Unfocus();
            if (this.CheckCommand != null)
                this.CheckCommand.Execute(null);
        }

        /// <summary>
        /// The label is only visible in read-only mode, so taps are ignored while the Entry is
        /// editable.
        /// </summary>
        private async void LabelEntryTapped(object sender, EventArgs e)
        {
            if (this.labelEntryField.IsVisible)
            {
                // The parameters are stored on AppShellViewModel before navigating, so the target
                // page can read them when it loads. The FolderItem carries the label's current
                // text as ItemSource.
                AppShellViewModel.SetParameterBool(true);
                AppShellViewModel.SetParameterObject(new FolderItem
                {
                    TypeItem = FolderItemEnum.GetFolderItemTextId(),
                    ItemSource = this.labelEntryField.Text
                }) ;
                // "FolderItemTextPage" is a relative Shell route, so it must be registered with
                // Routing for GoToAsync to succeed.
                await Shell.Current.GoToAsync("FolderItemTextPage");
            }
        }

       

       
        
    }
}
