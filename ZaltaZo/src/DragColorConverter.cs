/*
 * Maps a drag icon status to a card background colour from the app resources: the initial state
 * and any unknown status use the base card colour, the answer state the complement colour and the
 * ready state the accent colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class DragColorConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // Convert.ToInt32 accepts the DragIconStatus value itself, a boxed int or a numeric
            // string, so each case compares against the enum member cast to int; a null value
            // becomes 0.
            int state = System.Convert.ToInt32(value);
            switch(state)
            {
                case (int)DragIconStatus.Inicial:
                    return ResourceHelper.FindResource<Color>("BaseCardColor"); ;
                case (int)DragIconStatus.Answer:
                    return ResourceHelper.FindResource<Color>("ComplementColor"); ;
                case (int)DragIconStatus.ReadyToProgress:
                    return ResourceHelper.FindResource<Color>("AccentColor"); ;
                // Any number outside the three listed statuses falls back to the same colour as
                // the initial state.
                default:
                    return ResourceHelper.FindResource<Color>("BaseCardColor"); ;
            }
            
        }

        /// <summary>
        /// A colour cannot be turned back into a status, so a two-way binding would throw here.
        /// </summary>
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
