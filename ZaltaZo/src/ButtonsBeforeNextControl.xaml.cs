/*
 * A reusable view that lays out a back button and a next button in a grid and exposes their text,
 * commands, visibility, style, background color and the grid margin as bindable properties. Each
 * property's changed callback copies the new value onto a named XAML element (nextButton,
 * beforeButton or gridButtons), so pages set or bind these properties rather than reaching into
 * the buttons. The callbacks run only when a value changes, so a default value is not pushed into
 * the buttons; they keep whatever the XAML gives them until a value is assigned.
 */
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonsBeforeNextControl : ContentView
    {
        public ButtonsBeforeNextControl()
        {
            // Creates the named elements that every changed callback dereferences; values set by a
            // consuming page are applied after this constructor returns, so those elements already
            // exist.
            InitializeComponent();
        }

        /// <summary>
        /// The default text comes from AppResources.ButtonNext and is read once, when the static
        /// fields initialize, so a later culture change does not alter this default.
        /// </summary>
        public static BindableProperty NextButtonProperty = BindableProperty.Create(nameof(NextButton),
            typeof(string), typeof(ButtonsBeforeNextControl), AppResources.ButtonNext, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // The type test skips the update for any bindable that is not this control.
                if (bindable is ButtonsBeforeNextControl view)
                {
                    view.nextButton.Text = (string)newValue;
                }
            });

        /// <summary>
        /// Bindings call SetValue directly and bypass this wrapper, so any logic added to the
        /// getter or setter would be skipped; such logic belongs in the changed callback.
        /// </summary>
        public string NextButton
        {
            get => (string)GetValue(NextButtonProperty);
            set => SetValue(NextButtonProperty, value);
        }

        public static BindableProperty BeforeButtonProperty = BindableProperty.Create(nameof(BeforeButton),
            typeof(string), typeof(ButtonsBeforeNextControl), AppResources.ButtonBack, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is ButtonsBeforeNextControl view)
                {
                    view.beforeButton.Text = (string)newValue;
                }
            });

        public string BeforeButton
        {
            get => (string)GetValue(BeforeButtonProperty);
            set => SetValue(BeforeButtonProperty, value);
        }

        /// <summary>
        /// The default Thickness(0, 5, 0, 10) means 0 left, 5 top, 0 right and 10 bottom.
        /// </summary>
        public static BindableProperty MarginGridProperty = BindableProperty.Create(nameof(MarginGrid),
          typeof(Thickness), typeof(ButtonsBeforeNextControl), new Thickness(0, 5, 0, 10), defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, oldValue, newValue) =>
          {
              if (bindable is ButtonsBeforeNextControl view)
              {
                  view.gridButtons.Margin = (Thickness)newValue;
              }
          });

        public Thickness MarginGrid
        {
            get => (Thickness)GetValue(MarginGridProperty);
            set => SetValue(MarginGridProperty, value);
        }

        /// <summary>
        /// With a null default, the next button has no command until one is set or bound.
        /// </summary>
        public static readonly BindableProperty NextCommandProperty = BindableProperty.Create(
            propertyName: nameof(NextCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(ButtonsBeforeNextControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is ButtonsBeforeNextControl view)
                {
                    // Once a command is assigned, the Xamarin.Forms button enables and disables
                    // itself from the command's CanExecute, and a tap runs Execute.
                    view.nextButton.Command = (ICommand) newValue;
                }
            });

        public ICommand NextCommand
        {
            get => (ICommand)GetValue(NextCommandProperty);
            set => SetValue(NextCommandProperty, value);
        }


        public static readonly BindableProperty BeforeCommandProperty = BindableProperty.Create(
            propertyName: nameof(BeforeCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(ButtonsBeforeNextControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is ButtonsBeforeNextControl view)
                {
                    view.beforeButton.Command = (ICommand)newValue;
                }
            });

        public ICommand BeforeCommand
        {
            get => (ICommand)GetValue(BeforeCommandProperty);
            set => SetValue(BeforeCommandProperty, value);
        }

        /// <summary>
        /// The default is true, so both buttons are visible unless a page sets this property to
        /// false.
        /// </summary>
        public static readonly BindableProperty NextIsVisibleProperty = BindableProperty.Create(
            propertyName: nameof(NextIsVisible),
            returnType: typeof(bool),
            declaringType: typeof(ButtonsBeforeNextControl),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is ButtonsBeforeNextControl view)
                {
                    // Hiding a button with IsVisible removes it from layout, which the grid in the
                    // XAML then handles.
                    view.nextButton.IsVisible = (bool)newValue;
                }
            });

        public bool NextIsVisible
        {
            get => (bool)GetValue(NextIsVisibleProperty);
            set => SetValue(NextIsVisibleProperty, value);
        }

        public static readonly BindableProperty BeforeIsVisibleProperty = BindableProperty.Create(
            propertyName: nameof(BeforeIsVisible),
            returnType: typeof(bool),
            declaringType: typeof(ButtonsBeforeNextControl),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is ButtonsBeforeNextControl view)
                {
                    view.beforeButton.IsVisible = (bool)newValue;
                }
            });

        public bool BeforeIsVisible
        {
            get => (bool)GetValue(BeforeIsVisibleProperty);
            set => SetValue(BeforeIsVisibleProperty, value);
        }

        /// <summary>
        /// Chooses between two shared styles rather than setting individual visual properties.
        /// </summary>
        public static readonly BindableProperty NextIsImportantProperty = BindableProperty.Create(
            propertyName: nameof(NextIsImportant),
            returnType: typeof(bool),
            declaringType: typeof(ButtonsBeforeNextControl),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is ButtonsBeforeNextControl view)
                {
                    // For example, setting NextIsImportant to false gives the next button the
                    // secondary style, and setting it back to true restores the primary style.
                    if((bool)newValue)
                    {
                        view.nextButton.Style = ResourceHelper.FindResource<Style>("ButtonPrimaryStyle");
                    }
                    else
                    {
                        view.nextButton.Style = ResourceHelper.FindResource<Style>("ButtonSecondaryStyle");
                    }
                }
            });

        public bool NextIsImportant
        {
            get => (bool)GetValue(NextIsImportantProperty);
            set => SetValue(NextIsImportantProperty, value);
        }
        /// <summary>
        /// The default color is looked up by the AccentColor key once, when the static fields
        /// initialize, so later changes to that resource do not change this default. Unlike the
        /// other callbacks, this one casts the bindable directly instead of testing its type.
        /// </summary>
        public static readonly BindableProperty NextButtonColorProperty = BindableProperty.Create(
            nameof(NextButtonColor),
            typeof(Color),
            typeof(ButtonsBeforeNextControl),
            defaultValue: ResourceHelper.FindResource<Color>("AccentColor"),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((ButtonsBeforeNextControl)bindable).nextButton.BackgroundColor = (Color)newValue;
            });

        /// <summary>
        /// A color set here replaces the background color for the next button, whichever style
        /// NextIsImportant selected.
        /// </summary>
        public Color NextButtonColor
        {
            get => (Color)GetValue(NextButtonColorProperty);
            set => SetValue(NextButtonColorProperty, value);
        }
    }
}
