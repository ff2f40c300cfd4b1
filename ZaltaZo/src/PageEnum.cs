/*
 * Maps the five app pages between fixed integer ids (1 to 5) and their localized titles, read from
 * the resource class at each call. GetOptions gives the titles in id order, and GetId and GetText
 * convert between a title and an id. Both lookups test each page in turn and return the first
 * match. GetId returns 0 and GetText returns an empty string when nothing matches.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class PageEnum
    {
        public static int GetInboxId()
        {
            return 1;
        }
        public static int GetGroupsId()
        {
            return 2;
        }
        public static int GetScheduleId()
        {
            return 3;
        }
        public static int GetTopicsId()
        {
            return 4;
        }
        public static int GetNewsId()
        {
            return 5;
        }
        
        public static string GetInboxText()
        {
            return Resx.AppResources.TitleInbox;
        }

        public static string GetGroupsText()
        {
            return Resx.AppResources.TitleGroups;
        }

        public static string GetScheduleText()
        {
            return Resx.AppResources.TitleSchedule;
        }

        public static string GetTopicsText()
        {
            return Resx.AppResources.TitleTopics;
        }
        public static string GetNewsText()
        {
            return Resx.AppResources.Publications;
        }
        
        /// <summary>
        /// The array order follows the ids, so index + 1 is the id: GetOptions()[2] is the schedule
        /// title, and GetId on it gives 3.
        /// </summary>
        public static string[] GetOptions()
        {
            return new[] {GetInboxText(), GetGroupsText(), GetScheduleText(), GetTopicsText(), GetNewsText()};
        }
       
        /// <summary>
        /// Holds only the topics and news titles. Its indexes do not line up with ids: index 0 here
        /// is id 4.
        /// </summary>
        public static string[] GetOptionsExtra()
        {
            return new[] { GetTopicsText(), GetNewsText() };
        }
       
        /// <summary>
        /// Compares with string equality against the titles as the resources return them now. A
        /// title saved under another culture's resource text falls through to 0.
        /// </summary>
        public static int GetId(string textPage)
        {
            if (textPage == GetInboxText())
            {
                return GetInboxId();
            }

            if (textPage == GetGroupsText())
            {
                return GetGroupsId();
            }

            if (textPage == GetScheduleText())
            {
                return GetScheduleId();
            }

            if (textPage == GetTopicsText())
            {
                return GetTopicsId();
            }
            if (textPage == GetNewsText())
            {
                return GetNewsId();
            }

            // The 0 sentinel lies outside the 1 to 5 range, so a caller can tell "no page" apart
            // from a real page.
            return 0;
        }

        public static string GetText(int id)
        {
            if (id == GetInboxId())
            {
                return GetInboxText();
            }

            if (id == GetGroupsId())
            {
                return GetGroupsText();
            }

            if (id == GetScheduleId())
            {
                return GetScheduleText();
            }

            if (id == GetTopicsId())
            {
                return GetTopicsText();
            }

            if (id == GetNewsId())
            {
                return GetNewsText();
            }

            // An id outside 1 to 5, such as 0 from a failed GetId, gives an empty string rather
            // than an exception.
            return string.Empty;
        }
    }
}
