/*
 * Maps an integer day state to a Color looked up by key in the application resources. The
 * converter parameter picks one of two palettes. With no parameter or 1, the first palette gives
 * each state its own colour. With any other value, the second palette gives AccentColor to the
 * selected state and BaseCardColor to every other state.
 */
using Xamarin.Forms;
using System;

namespace ZaltaZo
{
    public class CalendarTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null parameter means palette 1. A string such as "2" is parsed, and a non-numeric
            // string makes Convert.ToInt32 throw a FormatException.
            int convert = parameter == null ? 1 : System.Convert.ToInt32(parameter);
            switch (convert)
            {
                case 1:
                    // The bound value must be a boxed int. A null or any other type makes this
                    // cast throw.
                    switch ((int)value)
                    {
                        case CalendarThereIsData.STATE_WITHDATA:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("BaseTextBoldColor");
                        case CalendarThereIsData.STATE_WITHOUTDATA:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("BaseTextColor");
                        case CalendarThereIsData.STATE_OUT:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("AccentColor");
                        case CalendarThereIsData.STATE_SELECTED:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("InverseTextColor");
                        // Ints outside the four known states fall back to the same colour as a day
                        // without data.
                        default:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("BaseTextColor");
                    }

                default:
                    switch ((int)value)
                    {
                        case CalendarThereIsData.STATE_WITHDATA:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("BaseCardColor");
                        case CalendarThereIsData.STATE_WITHOUTDATA:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("BaseCardColor");
                        case CalendarThereIsData.STATE_OUT:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("BaseCardColor");
                        case CalendarThereIsData.STATE_SELECTED:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("AccentColor");
                        default:
                            return ZaltaZo.ResourceHelper.FindResource<Color>("BaseCardColor");
                    }
            }
        }

        /// <summary>
        /// Returning null means this converter only works in one direction, from the source to the
        /// view.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }


    }

}
