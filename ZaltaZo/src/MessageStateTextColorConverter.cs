/*
 * Picks a message's text colour from its state id: state "3" gets the confirmed colour, while
 * states 0 to 2, null and any unknown id share the doubt colour. It uses the same state codes as
 * MessageStateOpacityConverter, so a confirmed message is both fully opaque and shown in the
 * confirmed colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class MessageStateTextColorConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // Comparing as text makes a numeric id and its string form equivalent; null becomes an
            // empty string and falls through to the default.
            var id = value == null ? string.Empty : value.ToString();
            switch (id)
            {
                case "0": // Message state: 0 - Voted not confirmed, 1 - Participation, 2 - Opinion, 3 - Confirmed
                    return ResourceHelper.FindResource<Color>("ColorMessageDoubt");
                case "1": // Participation
                    return ResourceHelper.FindResource<Color>("ColorMessageDoubt");
                case "2": // Opinion
                    return ResourceHelper.FindResource<Color>("ColorMessageDoubt");
                case "3": // Confirm
                    // This is the only branch with a different colour; for example state 2 is
                    // shown exactly like state 0.
                    return ResourceHelper.FindResource<Color>("ColorMessageConfirmed");
                // Unknown ids are shown like unconfirmed ones instead of in a neutral colour.
                default:
                    return ResourceHelper.FindResource<Color>("ColorMessageDoubt");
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
