using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Style of an action button from a bool: true (the button ends the flow, for example the
    /// members step of a new object) gives ButtonPrimaryStyle, false ButtonSecondaryStyle.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ItIsTheEndStyleConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            if (value is bool isTheEnd && isTheEnd)
            {
                return ResourceHelper.FindResource<Style>("ButtonPrimaryStyle");
            }
            return ResourceHelper.FindResource<Style>("ButtonSecondaryStyle");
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
