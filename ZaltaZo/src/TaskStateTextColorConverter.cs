/*
 * Chooses a task's text colour from its state id. The value is compared as text with the ids from
 * StateTaskObjEnum, one state at a time; only the expired state is shown in the not-accepted
 * colour, and proposal, pending, scheduled, cancelled, in-control, ended, unknown and null states
 * all get the base text colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class TaskStateTextColorConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {

            // Turning the value into text lets an int or a string id match the same state; null
            // becomes an empty string, which matches no state unless one of the ids is itself
            // empty.
            string id = (value == null ? string.Empty : value.ToString());

            // The checks run in order and return on the first match, so if two StateTaskObjEnum
            // ids were ever equal, the earlier branch would win.
            if (id == StateTaskObjEnum.GetStateProposalId())
            {// Proposal
                return ResourceHelper.FindResource<Color>("BaseTextColor");
            }

            if (id == StateTaskObjEnum.GetStatePendingId())
            {// Pending
                return ResourceHelper.FindResource<Color>("BaseTextColor");
            }

            if (id == StateTaskObjEnum.GetStateScheduledId())
            {// Scheduled
                return ResourceHelper.FindResource<Color>("BaseTextColor");
            }
            if (id == StateTaskObjEnum.GetStateCancelId())
            {// Cancelada
                return ResourceHelper.FindResource<Color>("BaseTextColor");
            }
            // Expired is the only state with its own colour; every other branch returns the same
            // colour as the fallback below.
            if (id == StateTaskObjEnum.GetStateExpiredId())
            {// Expired
                return ResourceHelper.FindResource<Color>("ColorNotAccept");
            }
            if (id == StateTaskObjEnum.GetStateInControlId())
            {// On Control
                return ResourceHelper.FindResource<Color>("BaseTextColor");
            }
            if (id == StateTaskObjEnum.GetStateEndedId())
            {// Ended
                return ResourceHelper.FindResource<Color>("BaseTextColor");
            }

            // Any id not listed above, including null, is shown with the base text colour.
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
