using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Icon of an automatic alert message from the alert type that DataService.AddMessageStep1
    /// stores in VideoSource: "1" a fired alarm, "2" a pending invitation or a task to see to.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MessageAlertTypeConverter : IValueConverter
    {
        #region Methods
        /// <summary>
        /// Glyphs of the MaterialCommunityIcons font; any other type shows no icon.
        /// </summary>
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case "1":
                    return "\uF020";
                case "2":
                    return "\uF026";
                default:
                    return string.Empty;
            }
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
