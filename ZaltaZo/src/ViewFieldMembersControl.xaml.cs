/*
 * A Xamarin.Forms content view that exposes bindable properties and copies each new value onto a
 * named child view, such as a title label, an entry, three avatars, a box and a chevron label.
 * Each property-changed callback casts the bindable object back to this control and writes the new
 * value to one child. ColorUnfocused and OpenPageCommand have no callback, so they only hold
 * values for bindings. Xamarin.Forms runs these callbacks only when a value actually changes, so
 * default values are not pushed into the children by this code. A tap runs OpenPageCommand with a
 * null parameter.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldMembersControl : ContentView
    {
        /// <summary>
        /// Two-way title text. The callback appends a colon, so a value of "Name" shows as "Name:"
        /// in labelTitleField.
        /// </summary>
        public static readonly BindableProperty TitleFieldProperty =
            BindableProperty.Create(
              propertyName: "TitleField",
              returnType: typeof(string),
              declaringType: typeof(ViewFieldMembersControl),
              defaultValue: "Title: ",
              defaultBindingMode: BindingMode.TwoWay,
              propertyChanged: SetTitleField
              );

        public string TitleField
        {
            get => (string)GetValue(TitleFieldProperty);
            set => SetValue(TitleFieldProperty, value);

        }
        /// <summary>
        /// If newValue is null, null?.ToString() yields null, and concatenating it with ":" leaves
        /// the label showing just ":".
        /// </summary>
        static void SetTitleField(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldMembersControl;
            if (control != null)
                control.labelTitleField.Text = newValue?.ToString() + ":";

        }

        /// <summary>
        /// One-way from source to control. The callback copies the value into entryField, and
        /// nothing here copies edits in the entry back into TextField.
        /// </summary>
        public static readonly BindableProperty TextFieldProperty =
            BindableProperty.Create(
              propertyName: "TextField",
              returnType: typeof(string),
              declaringType: typeof(ViewFieldMembersControl),
              defaultValue: string.Empty,
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: SetTextField
              );

        public string TextField
        {
            get => (string)GetValue(TextFieldProperty);
            set => SetValue(TextFieldProperty, value);
        }
        /// <summary>
        /// A null value stays null on the entry's Text, with no conversion to an empty string.
        /// </summary>
        static void SetTextField(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldMembersControl;
            if (control != null)
                control.entryField.Text = newValue?.ToString();

        }

        /// <summary>
        /// The string is assigned directly to avatar1.Source. The empty-string default never
        /// reaches the avatar unless the value changes.
        /// </summary>
        public static readonly BindableProperty Photo1Property =
         BindableProperty.Create(
           propertyName: "Photo1",
           returnType: typeof(string),
           declaringType: typeof(ViewFieldMembersControl),
           defaultValue: string.Empty,
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: SetPhoto1
           );

        public string Photo1
        {
            get => (string)GetValue(Photo1Property);
            set => SetValue(Photo1Property, value);
        }
        /// <summary>
        /// The as-cast and null check skip the update when the bindable object is some other type.
        /// </summary>
        static void SetPhoto1(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldMembersControl;
            if (control != null)
                control.avatar1.Source = newValue?.ToString();

        }

        /// <summary>
        /// Same pattern as Photo1, targeting avatar2.
        /// </summary>
        public static readonly BindableProperty Photo2Property =
         BindableProperty.Create(
           propertyName: "Photo2",
           returnType: typeof(string),
           declaringType: typeof(ViewFieldMembersControl),
           defaultValue: string.Empty,
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: SetPhoto2
           );

        public string Photo2
        {
            get => (string)GetValue(Photo2Property);
            set => SetValue(Photo2Property, value);
        }
        static void SetPhoto2(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldMembersControl;
            if (control != null)
                control.avatar2.Source = newValue?.ToString();

        }

        /// <summary>
        /// Same pattern as Photo1, targeting avatar3.
        /// </summary>
        public static readonly BindableProperty Photo3Property =
        BindableProperty.Create(
          propertyName: "Photo3",
          returnType: typeof(string),
          declaringType: typeof(ViewFieldMembersControl),
          defaultValue: string.Empty,
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: SetPhoto3
          );

        public string Photo3
        {
            get => (string)GetValue(Photo3Property);
            set => SetValue(Photo3Property, value);
        }
        static void SetPhoto3(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldMembersControl;
            if (control != null)
                control.avatar3.Source = newValue?.ToString();

        }

        /// <summary>
        /// The default comes from the "Gray10" resource through ResourceHelper.FindResource. As a
        /// static field initializer, it is resolved once when the type is first initialized, not
        /// for each instance. No callback is attached, so changing this value affects no child
        /// here.
        /// </summary>
        public static readonly BindableProperty ColorUnfocusedProperty =
        BindableProperty.Create(
          propertyName: "ColorUnfocused",
          returnType: typeof(Color),
          declaringType: typeof(ViewFieldMembersControl),
          defaultValue: ResourceHelper.FindResource<Color>("Gray10"),
          defaultBindingMode: BindingMode.TwoWay
         );

        public Color ColorUnfocused
        {
            get => (Color)GetValue(ColorUnfocusedProperty);
            set => SetValue(ColorUnfocusedProperty, value);
        }

        /// <summary>
        /// The default is resolved once from the "AccentColor" resource, like ColorUnfocused.
        /// Changes are pushed into the title label's text color.
        /// </summary>
        public static readonly BindableProperty ColorFocusedProperty =
        BindableProperty.Create(
          propertyName: "ColorFocused",
          returnType: typeof(Color),
          declaringType: typeof(ViewFieldMembersControl),
          defaultValue: ResourceHelper.FindResource<Color>("AccentColor"),
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: SetColorFocused
         );
        /// <summary>
        /// Unboxing with (Color) relies on the property's declared Color return type to guarantee
        /// the boxed value's type.
        /// </summary>
        static void SetColorFocused(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldMembersControl;
            if (control != null)
                control.labelTitleField.TextColor = (Color)newValue;

        }
        public Color ColorFocused
        {
            get => (Color)GetValue(ColorFocusedProperty);
            set => SetValue(ColorFocusedProperty, value);
        }

        /// <summary>
        /// Chooses the horizontal margin of boxField. The default of false is not applied through
        /// the callback until the value changes.
        /// </summary>
        public static readonly BindableProperty FieldShortProperty =
           BindableProperty.Create(
             propertyName: "FieldShort",
             returnType: typeof(bool),
             declaringType: typeof(ViewFieldMembersControl),
             defaultValue: false,
             defaultBindingMode: BindingMode.TwoWay,
             propertyChanged: SetFieldShort
             );
        /// <summary>
        /// When true, boxField gets a zero margin. When false, it gets a margin of -20 on the left
        /// and right, so the box extends 20 units past each side of its slot, 40 units wider in
        /// total.
        /// </summary>
        static void SetFieldShort(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldMembersControl;
            if (control != null)
            {
                if ((bool)newValue == true)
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
        /// <summary>
        /// Controls only the chevron's visibility.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty =
                 BindableProperty.Create(
                   propertyName: "IsReadOnly",
                   returnType: typeof(bool),
                   declaringType: typeof(ViewFieldMembersControl),
                   defaultValue: false,
                   defaultBindingMode: BindingMode.TwoWay,
                   propertyChanged: SetIsReadOnly
                   );
        /// <summary>
        /// When true, labelChevron is hidden; when false, it is shown. The tap handler below does
        /// not read this flag, so a tap still runs OpenPageCommand.
        /// </summary>
        static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldMembersControl;
            if (control != null)
            {
                if ((bool)newValue == true)
                {
                    control.labelChevron.IsVisible = false;
                }
                else
                {
                    control.labelChevron.IsVisible = true;
                }
            }

        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Command run on tap. It defaults to null, and the handler skips execution while it is
        /// unset.
        /// </summary>
        public static readonly BindableProperty OpenPageCommandProperty =
            BindableProperty.Create(
              propertyName: "OpenPageCommand",
              returnType: typeof(ICommand),
              declaringType: typeof(ViewFieldMembersControl),
              defaultValue: null,
              defaultBindingMode: BindingMode.TwoWay
              );

        public ICommand OpenPageCommand
        {
            get => (ICommand)GetValue(OpenPageCommandProperty);
            set => SetValue(OpenPageCommandProperty, value);
        }

        /// <summary>
        /// InitializeComponent creates the named child views that every callback writes to.
        /// Callbacks reach those children only through an instance built by this constructor.
        /// </summary>
        public ViewFieldMembersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Executes OpenPageCommand with a null parameter whenever it is set. CanExecute is not
        /// consulted before Execute is called.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (OpenPageCommand != null)
            {
                OpenPageCommand.Execute(null);
            }
        }
    }
}
