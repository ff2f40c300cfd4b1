/*
 * Drives an editor template for one folder item's extra "plus" setting, kept in
 * ViewModel.FI.ItemSourceLocal as newline-separated fields whose first field names the kind
 * (Percentage, Pressure or a temperature option). PlusCommand builds that string with default
 * values and MinusCommand clears it, and FaLabel_BindingContextChanged later reads the string back
 * to choose which grids and pickers show and to fill them. UpCommand and DownCommand reorder the
 * item inside the parent's ObservableCollection. The pressure check handler converts the stored
 * value into the next unit of a psi, Bar, MPa cycle and updates the unit picker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderInfoCollectionViewEdit2Template : ContentView
    {
        public FolderInfoCollectionViewEdit2Template()
        {
            InitializeComponent();

            // Points the template's own bindings at this control, so XAML can reach the commands
            // and SelectedOption/SelectedType defined below.
            BindingContext = this;


            // The command parameter must be the FolderItem to move; ChangeOrder casts it without a
            // check.
            UpCommand = new Command(obj => ChangeOrder(obj, 'u'));
            DownCommand = new Command(obj => ChangeOrder(obj, 'd'));
            // Writes a default setting string: "Percentage\n20" (two fields), or four fields of
            // option, type, unit and starting value for pressure and temperature.
            PlusCommand = new Command(() =>
            {
                if (SelectedOption == "Percentage")
                {
                    ViewModel.FI.ItemSourceLocal = SelectedOption + "\n" + "20";

                }
                else if (SelectedOption == "Pressure")
                {
                    // When PressureUnit matches none of the three units, nothing is written, but
                    // Icon is still re-raised below.
                    if (DefaultLibrary.PressureUnit == "psi")
                    {
                        ViewModel.FI.ItemSourceLocal = SelectedOption + "\n" + SelectedType + "\n" + "psi\n" + "0";
                    }
                    else if (DefaultLibrary.PressureUnit == "MPa")
                    {
                        ViewModel.FI.ItemSourceLocal = SelectedOption + "\n" + SelectedType + "\n" + "MPa\n" + "0";
                    }
                    else if (DefaultLibrary.PressureUnit == "Bar")
                    {
                        ViewModel.FI.ItemSourceLocal = SelectedOption + "\n" + SelectedType + "\n" + "Bar\n" + "0";
                    }
                }
                else
                {
                    if (DefaultLibrary.TemperatureUnit == "℃")
                    {
                        ViewModel.FI.ItemSourceLocal = SelectedOption + "\n" + "Temperature\n" + "℃\n" + "0";
                    }
                    else
                    {
                        // Any temperature unit other than ℃ falls here and gets ℉ with a starting
                        // value of 32.
                        ViewModel.FI.ItemSourceLocal = SelectedOption + "\n" + "Temperature\n" + "℉\n" + "32";
                    }
                }

                // Tells bindings on Icon to re-read after the stored string changes.
                OnPropertyChanged(nameof(Icon));
            });
            MinusCommand = new Command(() =>
            {
                // A null string is the "no plus" state that FaLabel_BindingContextChanged checks
                // first.
                ViewModel.FI.ItemSourceLocal = null;
                OnPropertyChanged(nameof(Icon));
            });
        }

        public ICommand UpCommand { get; }
        public ICommand DownCommand { get; }
        public ICommand PlusCommand { get; }
        public ICommand MinusCommand { get; }

        public string SelectedOption { get; set; }

        public string SelectedType { get; set; }

        /// <summary>
        /// Moves the item one slot by removing it and reinserting it at its old index ±1. With
        /// [A,B,C], moving B up gives index 1, then [A,C] after removal, then [B,A,C] after
        /// inserting at 0. The guards make "up" at index 0 and "down" at the last index do nothing.
        /// </summary>
        private void ChangeOrder(object obj, char direction)
        {
            FolderItem item = (FolderItem)obj;
            // ParentBindingContext must be the ObservableCollection<FolderItem> that holds the
            // item, or the cast throws.
            ObservableCollection<FolderItem> ColList = (ObservableCollection<FolderItem>)ParentBindingContext;

            if (direction == 'u' && ColList.IndexOf(item) - 1 > -1)
            {
                int index = ColList.IndexOf(item);
                ColList.Remove(item);
                ColList.Insert(index - 1, item);
            }
            else if (direction == 'd' && ColList.IndexOf(item) + 1 < ColList.Count)
            {
                int index = ColList.IndexOf(item);
                ColList.Remove(item);
                ColList.Insert(index + 1, item);
            }
        }

        /// <summary>
        /// The four option handlers only record which option index (0 to 3) was picked in
        /// FI.OptionDragged.
        /// </summary>
        private void Option0Clicked(object? sender, EventArgs e)
        {
            ViewModel.FI.OptionDragged = 0;
        }

        private void Option1Clicked(object? sender, EventArgs e)
        {
            ViewModel.FI.OptionDragged = 1;
        }

        private void Option2Clicked(object? sender, EventArgs e)
        {
            ViewModel.FI.OptionDragged = 2;
        }

        private void Option3Clicked(object? sender, EventArgs e)
        {
            ViewModel.FI.OptionDragged = 3;
        }

        private void FaLabel_BindingContextChanged(object? sender, EventArgs e)
        {

            // With no setting stored, adding one is allowed only if ParentBindingContext's text
            // starts with every entry of PlusCollectionLook.ItemsSource. An empty ItemsSource
            // leaves the flag true and allows it.
            if (ViewModel.FI.ItemSourceLocal == null)
            {
                // ItemsSource must be an ICollection<object> for this cast to succeed.
                ICollection<object> LookingForThese = (ICollection<object>)PlusCollectionLook.ItemsSource;
                bool SomethingSomewhere = true;
                foreach (object Looking in LookingForThese)
                {
                    if (!ParentBindingContext.ToString().StartsWith(Looking.ToString()))
                    {
                        SomethingSomewhere = false;
                        break;
                    }
                }
                TempInfo.IsVisible = false;
                TypeInfo.IsVisible = false;
                // One failed prefix locks the toggle and disables both YN and PR before returning.
                if (SomethingSomewhere == false)
                {
                    AddPlusToggler.IsEnabled = false;
                    AddPlusToggler.Text = "No \nChanges\nAllowed";
                    YesNoGrid.IsVisible = false;
                    PercentageGrid.IsVisible = false;
                    YN.IsEnabled = false;
                    PR.IsEnabled = false;
                    return;
                }
                AddPlusToggler.IsEnabled = true;
                AddPlusToggler.Text = "Add Plus";
                YesNoGrid.IsVisible = false;
                PercentageGrid.IsVisible = false;
                YN.IsEnabled = true;
                PR.IsEnabled = true;
                return;
            }
            else
            {
                AddPlusToggler.IsEnabled = true;
                AddPlusToggler.Text = "Delete Plus";
                TempInfo.IsVisible = false;
                TypeInfo.IsVisible = false;
                // All detail panels are hidden first, so only the one matching the stored prefix
                // is shown below.
                YesNoGrid.IsVisible = false;
                PercentageGrid.IsVisible = false;
                if (ViewModel.FI.ItemSourceLocal.StartsWith("Yes/No"))
                {
                    YesNoGrid.IsVisible = true;
                    YN.IsEnabled = true;
                }
                else if (ViewModel.FI.ItemSourceLocal.StartsWith("Percentage"))
                {
                    PercentageGrid.IsVisible = true;
                    // The slider appears only when FI.ItemSource is exactly "3"; the entry always
                    // shows field 1 of the stored string.
                    Slider.IsVisible = ViewModel.FI.ItemSource == "3";
                    SliderEntry.Text = ViewModel.FI.ItemSourceLocal.Split('\n')[1];
                }
                else if (ViewModel.FI.ItemSourceLocal.StartsWith("Temperature"))
                {
                    // Temperature strings need four fields: option, type, unit and value, read
                    // from indexes 1 to 3.
                    string[] SplitData = ViewModel.FI.ItemSourceLocal.Split('\n');
                    TempInfo.IsVisible = true;
                    TempSelection.SelectedItem = SplitData[1];
                    TempSliderSelectionUnit.SelectedItem = SplitData[2];
                    TempEntry.Text = SplitData[3];
                }
                else
                {
                    // Any other prefix, such as Pressure, is read as option, type, unit and value
                    // and goes into the type pickers.
                    string[] SplitData = ViewModel.FI.ItemSourceLocal.Split('\n');
                    TypeInfo.IsVisible = true;
                    TypeSelection.SelectedItem = SplitData[1];
                    OptionsSelection.SelectedItem = SplitData[0];
                    TypeSliderOptions.SelectedItem = SplitData[2];
                    TypeSliderText.Text = SplitData[3];
                }
            }
        }

        private void Gluggy_BindingContextChanged(object? sender, EventArgs e)
        {
            // Returns early and leaves the picker as it is when no view model is set yet.
            if (ViewModel == null)
            {
                return;
            }
            if (DefaultLibrary.TemperatureUnit == "℃")
            {
                ICollection<object> InTheCity = ((ICollection<object>)(TempSliderSelectionUnit.ItemsSource));
                // The first entry of the unit list is used for TemperatureType.C and the last
                // entry for any other type; an empty list makes First throw.
                if (ViewModel.FI.T.TemperatureType == TemperatureType.C)
                {
                    TempSliderSelectionUnit.SelectedItem = InTheCity.First();
                }
                else
                {
                    TempSliderSelectionUnit.SelectedItem = InTheCity.ElementAt(InTheCity.Count() - 1);
                }
            }
            else
            {
                ICollection<object> InTheCity = ((ICollection<object>)(TempSliderSelectionUnit.ItemsSource));
                if (ViewModel.FI.T.TemperatureType == TemperatureType.C)
                {
                    TempSliderSelectionUnit.SelectedItem = InTheCity.First();
                }
                else
                {
                    TempSliderSelectionUnit.SelectedItem = InTheCity.ElementAt(InTheCity.Count() - 1);
                }
            }
        }

        private void PressureRadCheck_CheckedChanged(object? sender, CheckedChangedEventArgs e)
        {
            if (!PressureRadCheck.IsChecked)
            {
                // Field 3 of the stored string is the numeric value. It is always converted from
                // the stored text, so repeated toggles do not compound rounding.
                string original = ViewModel.FI.ItemSourceLocal.Split('\n')[3];
                // Each case converts to the next unit in the psi → Bar → MPa → psi cycle and
                // selects it. An unrecognised unit leaves the text and the picker unchanged.
                switch (PressureViewOptions.SelectedItem)
                {
                    case "psi":
                        PressureSliderText.Text = Math.Round(double.Parse(original) / 0.0001450377 * 0.00001, 2).ToString();
                        PressureSliderOptions.SelectedItem = "Bar";
                        break;
                    case "Bar":
                        PressureSliderText.Text = Math.Round(double.Parse(original) * 1 / 10, 2).ToString();
                        PressureSliderOptions.SelectedItem = "MPa";
                        break;
                    case "MPa":
                        PressureSliderText.Text = Math.Round(double.Parse(original) * 1000000 * 0.0001450377, 2).ToString();
                        PressureSliderOptions.SelectedItem = "psi";
                        break;
                    default:
                        break;
                }
            }
            else 
            {
                string original = ViewModel.FI.ItemSourceLocal.Split('\n')[3];
                switch (PressureViewOptions.SelectedItem)
                {
                    case "psi":
                        // For example, a stored "29" shown in psi becomes 29 / 14.5 = 2 and the
                        // unit switches to Bar.
                        PressureSliderText.Text = Math.Round(double.Parse(original) * 1 / 14.5, 2).ToString();
                        PressureSliderOptions.SelectedItem = "Bar";
                        break;
                    case "Bar":
                        // For example, "25" in Bar becomes 2.5 and the unit switches to MPa.
                        PressureSliderText.Text = Math.Round(double.Parse(original) * 1 / 10, 2).ToString();
                        PressureSliderOptions.SelectedItem = "MPa";
                        break;
                    case "MPa":
                        PressureSliderText.Text = Math.Round(double.Parse(original) * 10 * 14.5, 2).ToString();
                        PressureSliderOptions.SelectedItem = "psi";
                        break;
                    default:
                        break;
                }
            }
            // On Android and iOS, SelectionMade is called right away unless the user is still
            // typing in the text field.
            if ((Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS) && PressureSliderText.IsFocused == false)
            {
                SelectionMade(this, null);
            }
        }
    }
}
