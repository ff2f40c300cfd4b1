/*
 * Picks the text colour for a meeting from its state id. The value is compared as text with the
 * ids returned by StateMeetingEnum, and only the cancelled state is drawn in the not-accepted
 * colour; proposed, confirmed, finished, unknown and null states all use the base text colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class MeetingStateTextColorConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {

            // Converting to text lets an int or a string id match the same state id; null becomes
            // an empty string, which matches no state unless one of the ids is itself empty.
            var id = value == null ? string.Empty : value.ToString();
            if (id == StateMeetingEnum.GetStateProposedId())
            {// Proposal
                return ResourceHelper.FindResource<Color>("BaseTextColor");
            }

            if (id == StateMeetingEnum.GetStateConfirmedId())
            {// Confirmed
                return ResourceHelper.FindResource<Color>("BaseTextColor");
            }

            if (id == StateMeetingEnum.GetStateFinishedId())
            {// Finished
                return ResourceHelper.FindResource<Color>("BaseTextColor");
            }
            // Cancelled is the only state whose colour differs; the three checks above give the
            // same base colour as the fallback below.
            if (id == StateMeetingEnum.GetStateCancelledId())
            {// Cancelada
                return ResourceHelper.FindResource<Color>("ColorNotAccept");
            }


            return ResourceHelper.FindResource<Color>("BaseTextColor");


        }

        /// <summary>
        /// The colour is passed back unchanged; no state id is recovered from it.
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
