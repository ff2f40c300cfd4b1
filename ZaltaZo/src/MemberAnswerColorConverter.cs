/*
 * Colours a member's answer from its integer code, using the accept colour for 1, the not-accepted
 * colour for 0 and 2, and the base text colour for anything else.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class MemberAnswerColorConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // A direct unboxing cast, so the value must be a boxed int; null, a string or a long
            // throws InvalidCastException.
            int answer = (int)value;
            switch (answer)
            {
                // Answers 0 and 2 share one colour, so only answer 1 stands out; for example
                // answer 2 is shown exactly like answer 0.
                case 0:
                    return ResourceHelper.FindResource<Color>("ColorNotAccept");

                case 1:
                    return ResourceHelper.FindResource<Color>("ColorAccept");

                case 2:
                    return ResourceHelper.FindResource<Color>("ColorNotAccept");

                // Any other integer, such as 5 or -1, gets the neutral text colour.
                default:
                    return ResourceHelper.FindResource<Color>("BaseTextColor");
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
