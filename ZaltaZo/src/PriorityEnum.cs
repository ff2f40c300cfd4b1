/*
 * Converts between four priority levels, whose ids are the strings "1" to "4", and their localized
 * labels. GetOptions lists the labels in id order for a picker. GetId and GetText convert in
 * either direction by testing each level in turn. Either lookup returns an empty string when
 * nothing matches.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class PriorityEnum
    {
        /// <summary>
        /// The ids are strings, not numbers, so equality is exact text: "01" or " 1" match no
        /// level.
        /// </summary>
        public static string GetStatePriority1Id()
        {
            return "1";
        }

        public static string GetStatePriority2Id()
        {
            return "2";
        }
        public static string GetStatePriority3Id()
        {
            return "3";
        }
        public static string GetStatePriority4Id()
        {
            return "4";
        }

        public static string GetStatePriority1Text()
        {
            return Resx.AppResources.Priority1;
        }

        public static string GetStatePriority2Text()
        {
            return Resx.AppResources.Priority2;
        }

        public static string GetStatePriority3Text()
        {
            return Resx.AppResources.Priority3;
        }

        public static string GetStatePriority4Text()
        {
            return Resx.AppResources.Priority4;
        }

        /// <summary>
        /// Index + 1 equals the id as a number: GetOptions()[3] is the Priority4 label, and GetId
        /// on it returns "4".
        /// </summary>
        public static string[] GetOptions()
        {
            return new[] {GetStatePriority1Text(), GetStatePriority2Text(), GetStatePriority3Text(), GetStatePriority4Text()};
        }

        /// <summary>
        /// If two priority resources held the same text, the first level checked would win, because
        /// the checks run from 1 to 4.
        /// </summary>
        public static string GetId(string textProprity)
        {
            if (textProprity == GetStatePriority1Text())
            {
                return GetStatePriority1Id();
            }

            if (textProprity == GetStatePriority2Text())
            {
                return GetStatePriority2Id();
            }

            if (textProprity == GetStatePriority3Text())
            {
                return GetStatePriority3Id();
            }

            if (textProprity == GetStatePriority4Text())
            {
                return GetStatePriority4Id();
            }

            // An empty string marks an unmatched label. It is not one of the ids "1" to "4".
            return string.Empty;
        }

        /// <summary>
        /// Checks run from level 1 to level 4, so an id outside that set, such as "5", returns an
        /// empty string.
        /// </summary>
        public static string GetText(string id)
        {
            if (id == GetStatePriority1Id())
            {
                return GetStatePriority1Text();
            }

            if (id == GetStatePriority2Id())
            {
                return GetStatePriority2Text();
            }

            if (id == GetStatePriority3Id())
            {
                return GetStatePriority3Text();
            }

            if (id == GetStatePriority4Id())
            {
                return GetStatePriority4Text();
            }

            return string.Empty;
        }
    }
}
