using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Margin of a sent message's bubble from its KeyReplyMessage: 50 free on the left, as in the
    /// reply preview; a reply loses its top gap so it joins the preview drawn above it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MessageGridRightMarginConverter : IValueConverter
    {
        #region Methods
        /// <summary>
        /// Image bubbles pass the parameter "1"; they keep the same margins so they line up with
        /// the reply preview.
        /// </summary>
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            double top = string.IsNullOrEmpty(value as string) ? 6 : 0;
            return new Thickness(50, top, 0, 6);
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
