using System;
using System.Diagnostics.CodeAnalysis;
using ZaltaZo.Resx;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Text shown on a list card from its Accepted flag: the invitation text until the invitation
    /// is accepted, nothing after.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AcceptedConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            if (value is bool accepted && !accepted)
            {
                return AppResources.Invitation;
            }
            return string.Empty;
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
