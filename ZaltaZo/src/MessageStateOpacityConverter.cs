/*
 * Gives the opacity for a message from its state id: only state "3" is fully opaque, and every
 * other state, including null and unknown ids, is drawn at half opacity.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class MessageStateOpacityConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // The id is compared as text, so the int 3 and the string "3" both match the fully
            // opaque case; null becomes an empty string and takes the default.
            var id = value == null ? string.Empty : value.ToString();
            switch (id)
            {
                case "0": // Voted not confirmed, then message not confirmed
                    // Results are boxed doubles, the type an Opacity property takes; a value such
                    // as 0.5f would not match it.
                    return 0.5;
                case "1": // Participation
                    return 0.5;
                case "2": // Opinion
                    return 0.5;
                case "3": // Confirm
                    return 1d;
                // Any id outside 0 to 3 gets the same dimmed look as an unconfirmed message.
                default:
                    return 0.5;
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
