using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Maps a colour number to its theme colour: an author's number (Message.AuthorColor, 1 to 8)
    /// or, with the parameter "t", a topic's number (ColorTopic, 1 to 21).
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MessageAuthorConverter : IValueConverter
    {
        #region Methods
        /// <summary>
        /// A null or non-numeric value gives 0, which ColorEnum maps to its first colour.
        /// </summary>
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            int.TryParse(value?.ToString(), out int num);
            if (parameter?.ToString() == "t")
            {
                return ColorEnum.GetColorTopic(num);
            }
            return ColorEnum.GetColorMessage(num);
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
