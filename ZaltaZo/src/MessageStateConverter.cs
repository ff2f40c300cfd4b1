/*
 * Turns a message state id into a one-character glyph string for an icon label, with an empty
 * string when the state is null or unknown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class MessageStateConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {

            // Comparing as text lets both int and string ids match; null becomes an empty string,
            // which hits the default case and shows no glyph.
            var id = value == null ? string.Empty : value.ToString();
            switch (id)
            {
                case "0":
                    return "\uF150";
                case "1":
                    return "\uF12C";
                // States 2 and 3 return the same glyph, so the icon alone does not separate them;
                // MessageStateOpacityConverter and MessageStateTextColorConverter are the ones
                // that single out state 3.
                case "2":
                    return "\uF12D";
                case "3":
                    return "\uF12D";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The glyph is passed back unchanged rather than mapped to a state id.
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
