using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Sizes a grid row or column from a bool: true gives the size in the parameter (Auto when
    /// there is none), false collapses the section to 0.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GridSectionIsVisibleConverter : IValueConverter
    {
        #region Methods
        /// <summary>
        /// The parameter is a number such as "80"; a null or non-bool value collapses the section.
        /// </summary>
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            return GetSize(value is bool isVisible && isVisible, parameter);
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Size of a shown or hidden section, shared with GridSectionIsNotVisibleConverter.
        /// </summary>
        public static GridLength GetSize(bool isVisible, object parameter)
        {
            if (!isVisible)
            {
                return new GridLength(0);
            }
            if (parameter == null)
            {
                return GridLength.Auto;
            }
            return new GridLength(System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
