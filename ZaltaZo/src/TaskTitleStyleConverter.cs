/*
 * Picks the title style for a task card from its state id: cancelled and ended tasks use the
 * finished title style, and every other state uses the normal card title style.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class TaskTitleStyleConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // ToString is called without a null check, so the bound state must be present; int and
            // string ids compare the same way.
            var id = value.ToString();
            // A task counts as finished for styling when it is either cancelled or ended; an
            // expired task keeps the normal style.
            if ((id == StateTaskObjEnum.GetStateCancelId())
               || (id == StateTaskObjEnum.GetStateEndedId()))
            {
                return ResourceHelper.FindResource<Style>("CardTitleFinishedStyle");
            }
            else
            {
                return ResourceHelper.FindResource<Style>("CardTitleStyle");
            }
        }

        /// <summary>
        /// The style is passed back as is; no state is recovered from it.
        /// </summary>
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            return value;
        }
        #endregion
    }
}
