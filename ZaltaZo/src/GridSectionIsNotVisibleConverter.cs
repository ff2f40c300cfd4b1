using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// The opposite of GridSectionIsVisibleConverter: the section shows while the bool is false.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GridSectionIsNotVisibleConverter : IValueConverter
    {
        #region Methods
        /// <summary>
        /// A null or non-bool value counts as false, so the section shows.
        /// </summary>
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            return GridSectionIsVisibleConverter.GetSize(!(value is bool isHidden && isHidden), parameter);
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
