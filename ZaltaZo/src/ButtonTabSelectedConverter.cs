/*
 * Maps a boolean "selected" flag to a tab button colour taken from the app resources. A selected
 * button is tinted by an integer code passed as the converter parameter: codes 0, 1, 2, 3, 11 and
 * 12 each pick a named colour, and an unknown code or no parameter gives the accent colour. An
 * unselected button uses the tab bar's disabled colour, which is where this converter differs from
 * BoxViewTabSelectedConverter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class ButtonTabSelectedConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {


            // Direct unboxing means only a boxed bool is accepted; null or a string such as "True"
            // throws.
            if ((bool)value)
            {

                if (!(parameter is null))
                {
                    // The parameter may be a string from XAML or a number, since Convert.ToInt32
                    // parses both; for parameter "12" the group colour is returned.
                    var id_group_type = System.Convert.ToInt32(parameter);

                    if (id_group_type == 0)
                    {
                        return ResourceHelper.FindResource<Color>("AccentColor");
                    }
                    if (id_group_type == 11)
                    {
                        return ResourceHelper.FindResource<Color>("ColorTask");

                    }

                    if (id_group_type == 12)
                    {
                        return ResourceHelper.FindResource<Color>("ColorGroup");

                    }

                    if (id_group_type == 1)
                    {
                        return ResourceHelper.FindResource<Color>("ComplementColor");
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
                // Every unselected button gets this colour, whatever the parameter holds.
                return ResourceHelper.FindResource<Color>("TabBarDisabledColor");
            }
        }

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
