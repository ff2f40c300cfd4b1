/*
 * Turns a recording flag into a theme colour for bindings. Only a boxed true selects the
 * ColorNotAccept resource; false, null or any non-bool value gets AccentColor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Colour of the recording text and button from IsRecord: red while recording, the accent
    /// colour otherwise.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RecordAudioColorConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // The type pattern fails on null or a non-bool value, so those cases fall through to
            // the accent colour.
            if (value is bool isRecord && isRecord)
            {
                return ResourceHelper.FindResource<Color>("ColorNotAccept");
            }
            return ResourceHelper.FindResource<Color>("AccentColor");
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, because converting back throws.
            throw new NotImplementedException();
        }
        #endregion
    }
}
