using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Turns a bool into its opposite, for example to show a view only while a flag is false.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class InvertedBoolConverter : IValueConverter
    {
        #region Methods
        /// <summary>
        /// A null or non-bool value counts as false and gives true.
        /// </summary>
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        /// <summary>
        /// Inverts back, so two-way bindings store the opposite of the view's value.
        /// </summary>
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
        #endregion
    }
}
