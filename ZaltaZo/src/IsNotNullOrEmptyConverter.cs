using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// True when the bound text has content, so a view shows only when there is something to show.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class IsNotNullOrEmptyConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
