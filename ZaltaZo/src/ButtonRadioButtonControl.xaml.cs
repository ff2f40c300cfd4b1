/*
 * A Xamarin.Forms view that pairs a title label with a tappable check indicator inside a grid.
 * Each bindable property pushes its value into the named child elements through its
 * propertyChanged callback: title text, a selection string turned into the grid background color,
 * the indicator's column and width, and a box background. A tap toggles IsChecked, whose callback
 * shows or hides the check elements. When it turns on, the callback also runs
 * CheckedChangedCommand with the BindingContext.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonRadioButtonControl : ContentView
    {
        public static readonly BindableProperty TitleFieldProperty = BindableProperty.Create(
            "TitleField", typeof(string), typeof(ButtonRadioButtonControl), "Titulo", propertyChanged: SetTitleField);

        /// <summary>
        /// Stored as a string, default "1"; its callback sends the string through
        /// SelectedColorConverter and uses the resulting Color as gridEntry's background.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
            "IsSelected", typeof(string), typeof(ButtonRadioButtonControl), "1", propertyChanged: SetIsSelected);

        /// <summary>
        /// The chosen column gets the fixed WidthRadioButton width and receives gridRB, while the
        /// other of columns 0 and 1 becomes star-sized and holds the title. For example, value 1
        /// gives column 1 a width of 50 and puts the title in a star-sized column 0. The value must
        /// index an existing column definition.
        /// </summary>
        public static BindableProperty ColumnRadioButtonProperty = BindableProperty.Create(
            "ColumnRadioButton", typeof(int), typeof(ButtonRadioButtonControl), 0, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = bindable as ButtonRadioButtonControl;
                if (control != null)
                {
                    var val = (int)newValue;
                    control.gridEntry.ColumnDefinitions[val].Width = new GridLength(control.WidthRadioButton);
                    Grid.SetColumn(control.gridRB, val);

                    if (val == 0)
                    {
                        control.gridEntry.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                        Grid.SetColumn(control.labelTitleField, 1);
                    }
                    else
                    {
                        control.gridEntry.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        Grid.SetColumn(control.labelTitleField, 0);
                    }
                }
            });

        /// <summary>
        /// Only the column currently holding the indicator is resized; the star-sized title column
        /// keeps its width.
        /// </summary>
        public static BindableProperty WidthRadioButtonProperty = BindableProperty.Create(
            "WidthRadioButton", typeof(double), typeof(ButtonRadioButtonControl), 50d, propertyChanged:(bindable, oldValue, newValue) =>
            {
                var control = bindable as ButtonRadioButtonControl;
                if (control != null)
                {
                    // Reads ColumnRadioButton at call time, so the width follows wherever the
                    // indicator currently sits.
                    control.gridEntry.ColumnDefinitions[control.ColumnRadioButton].Width = new GridLength((double)newValue);
                }
            });

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            "IsChecked", typeof(bool), typeof(ButtonRadioButtonControl), false, propertyChanged: SetChecked);

        public static readonly BindableProperty CheckedChangedCommandProperty = BindableProperty.Create(
            "CheckedChangedCommand", typeof(System.Windows.Input.ICommand), typeof(ButtonRadioButtonControl));

        /// <summary>
        /// The default comes from a resource lookup that runs once, when this static field is
        /// initialized.
        /// </summary>
        public static readonly BindableProperty BackgroundColorRBProperty = BindableProperty.Create(
            "BackgroundColorRB", typeof(Color), typeof(ButtonRadioButtonControl), ResourceHelper.FindResource<Color>("BasePageColor"), propertyChanged: SetBackgroundColor);



        public ButtonRadioButtonControl()
        {
            InitializeComponent();
        }


        #region Title Field
        static void SetTitleField(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ButtonRadioButtonControl;
            if (control != null)
            {
                control.labelTitleField.Text = newValue.ToString();
            }
        }

        public string TitleField
        {
            get { return (string)GetValue(TitleFieldProperty); }
            set { SetValue(TitleFieldProperty, value); }
        }
        #endregion

        #region IsSelected
        static void SetIsSelected(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ButtonRadioButtonControl;
            if (control != null)
            {
                var converter = new SelectedColorConverter();
                // The converter is called with no target type, parameter or culture, and its
                // result is cast straight to Color.
                control.gridEntry.BackgroundColor = (Color)converter.Convert(newValue.ToString(), null, null, null);
            }
        }

        public string IsSelected
        {
            get { return (string)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        #endregion



        public int ColumnRadioButton
        {
            get { return (int)GetValue(ColumnRadioButtonProperty); }
            set { SetValue(ColumnRadioButtonProperty, value); }
        }
        public double WidthRadioButton
        {
            get { return (double)GetValue(WidthRadioButtonProperty); }
            set { SetValue(WidthRadioButtonProperty, value); }
        }

        
        #region IsChecked
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        static void SetChecked(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ButtonRadioButtonControl;
            // The test uses the check element's visibility rather than oldValue, so setting a
            // value that already matches what is shown changes nothing and does not rerun the
            // command.
            if (control != null && control.check.IsVisible != (bool)newValue)
            {
                control.checkLabel.IsVisible = (bool)newValue;
                control.check.IsVisible = (bool)newValue;
                

                // The command runs only on the change to checked; unchecking just hides the check
                // elements.
                if (control.CheckedChangedCommand != null && (bool)newValue)
                {
                    // The BindingContext is the parameter, so the command's handler receives the
                    // object this control is bound to.
                    control.CheckedChangedCommand.Execute(control.BindingContext);
                }
            }
        }
        #endregion

        #region CheckedChangedCommand
        public System.Windows.Input.ICommand CheckedChangedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(CheckedChangedCommandProperty); }
            set { SetValue(CheckedChangedCommandProperty, value); }
        }
        #endregion

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Going through the property, not the child elements, routes each tap through
            // SetChecked, so a tap on a checked control unchecks it.
            IsChecked = !IsChecked;
        }

        static void SetBackgroundColor(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ButtonRadioButtonControl;
            if (control != null)
            {
                // This colors boxTotal, separate from the gridEntry background that IsSelected
                // sets.
                control.boxTotal.BackgroundColor = (Color)newValue;
            }
        }

        public Color BackgroundColorRB
        {
            get { return (Color)GetValue(BackgroundColorRBProperty); }
            set { SetValue(BackgroundColorRBProperty, value); }
        }
    }
}
