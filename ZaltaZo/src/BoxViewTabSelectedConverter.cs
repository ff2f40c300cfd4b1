/*
 * Turns a boolean "selected" flag into a background colour from the app resources, so a selected
 * tab indicator is tinted by the kind of item its tab stands for and an unselected one falls back
 * to the base card colour. The tint for the selected case comes from the converter parameter,
 * which is read as an integer code; codes 0, 1, 2, 3, 11 and 12 each name a colour resource, and
 * any other code or a missing parameter gives the accent colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class BoxViewTabSelectedConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {


            // The value is unboxed straight to bool, so the binding must supply a real boolean;
            // null or another type throws instead of reaching the unselected branch.
            if ((bool)value)
            {

                if (!(parameter is null))
                {
                    // Convert.ToInt32 takes a XAML string parameter such as "11" as well as a
                    // boxed number; a non-numeric string throws FormatException.
                    var id_group_type = System.Convert.ToInt32(parameter);

                    if (id_group_type == 0)
                    {
                        return ResourceHelper.FindResource<Color>("AccentColor");
                    }

                    if (id_group_type == 1)
                    {
                        return ResourceHelper.FindResource<Color>("ComplementColor");
                    }

                    if (id_group_type == 11)
                    {
                        return ResourceHelper.FindResource<Color>("ColorTask");

                    }

                    if (id_group_type == 12)
                    {
                        return ResourceHelper.FindResource<Color>("ColorGroup");

                    }

                    if (id_group_type == 2)
                    {
                        return ResourceHelper.FindResource<Color>("ColorNotAccept");
                    }

                    if (id_group_type == 3)
                    {
                        return ResourceHelper.FindResource<Color>("ColorMeeting");
                    }

                    return ResourceHelper.FindResource<Color>("AccentColor");


                }
                return ResourceHelper.FindResource<Color>("AccentColor");
            }
            else
            {
                return ResourceHelper.FindResource<Color>("BaseCardColor");
            }
        }

        /// <summary>
        /// The colour is handed back unchanged rather than turned back into a bool.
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
