/*
 * Maps a numeric or string selection state to a page background colour: "2" gives the card colour,
 * "3" the selected page colour, and "1" or any other value the plain page colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class SelectedColorConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // ToString is called directly, so the value must not be null; the int 3 and the string
            // "3" both pick the selected page colour.
            switch (value.ToString())
            {
                case "1":
                    return ResourceHelper.FindResource<Color>("BasePageColor");
                case "2":
                    return ResourceHelper.FindResource<Color>("BaseCardColor");
                case "3":
                    return ResourceHelper.FindResource<Color>("BasePageSelectedColor");
                // Unknown values share the colour of state "1".
                default:
                    return ResourceHelper.FindResource<Color>("BasePageColor");
            }
            
        }

        /// <summary>
        /// The colour is returned unchanged rather than mapped back to a state.
        /// </summary>
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {

            return value;
        }
        #endregion
    }
}
