/*
 * Maps four meeting states to string ids and localized labels, and gives a localized message for a
 * state change. The ids do not follow listing order: Proposed is "1" and Confirmed is "2". GetId
 * and GetText convert between label and id by testing each state in turn, and return an empty
 * string when nothing matches. GetChangeStateText takes the new state's id and picks the matching
 * change message.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class StateMeetingEnum
    {
        public static string GetStateConfirmedId()
        {
            return "2";
        }
        public static string GetStateProposedId()
        {
            return "1";
        }
        public static string GetStateCancelledId()
        {
            return "3";
        }
        public static string GetStateFinishedId()
        {
            return "4";
        }

        public static string GetStateConfirmedText()
        {
            return Resx.AppResources.MeetingStateConfirmed;
        }
        public static string GetStateProposedText()
        {
            return Resx.AppResources.MeetingStateProposed;
        }
        public static string GetStateCancelledText()
        {
            return Resx.AppResources.MeetingStateCancelled;
        }
        public static string GetStateFinishedText()
        {
            return Resx.AppResources.MeetingStateFinished;
        }

        /// <summary>
        /// Confirmed comes first here although its id is "2". Index + 1 is therefore not the id:
        /// index 0 is Confirmed ("2") and index 1 is Proposed ("1"). Map a choice through GetId
        /// instead.
        /// </summary>
        public static string[] GetOptions()
        {
            return new[] {GetStateConfirmedText(), GetStateProposedText(), GetStateCancelledText(), GetStateFinishedText()};
        }

        /// <summary>
        /// Equality is tested against the labels as the resources return them at call time, and the
        /// first matching state wins.
        /// </summary>
        public static string GetId(string textSate)
        {
            if (textSate == GetStateConfirmedText())
            {
                return GetStateConfirmedId();
            }

            if (textSate == GetStateProposedText())
            {
                return GetStateProposedId();
            }

            if (textSate == GetStateCancelledText())
            {
                return GetStateCancelledId();
            }

            if (textSate == GetStateFinishedText())
            {
                return GetStateFinishedId();
            }

            return string.Empty;
        }

        public static string GetText(string id)
        {
            if (id == GetStateConfirmedId())
            {
                return GetStateConfirmedText();
            }

            if (id == GetStateProposedId())
            {
                return GetStateProposedText();
            }

            if (id == GetStateCancelledId())
            {
                return GetStateCancelledText();
            }

            if (id == GetStateFinishedId())
            {
                return GetStateFinishedText();
            }

            return string.Empty;
        }

        /// <summary>
        /// The ids are distinct, so the order of these checks does not change the result.
        /// </summary>
        public static string GetChangeStateText(string stateAfter)
        {
            if (stateAfter == GetStateConfirmedId())
            {
                return AppResources.MeetingChangedStateConfirmed;
            }

            if (stateAfter == GetStateProposedId())
            {
                return AppResources.MeetingChangedStateNotConfirmed;
            }

            // Moving to Finished yields an empty message rather than a change notice.
            if (stateAfter == GetStateFinishedId())
            {
                return string.Empty;
            }

            if (stateAfter == GetStateCancelledId())
            {
                return AppResources.MeetingChangedStateCanceled;
            }

            // An id that is none of the four states, including an empty string, gets the generic
            // MeetingChangedState message instead of an empty result.
            return AppResources.MeetingChangedState;
        }

        

    }
}
