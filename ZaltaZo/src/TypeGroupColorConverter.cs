/*
 * Colours an item from a composite key written as a type code with an optional suffix after an
 * underscore. The part before the first underscore chooses the kind of item, such as 1, 2, 3, 5 or
 * "Profile", and the suffix refines the colour for some kinds: a suffix "2" switches types 1 and 2
 * to the channel colour, and a task type name picks a task colour for type 3. Null, empty or
 * unknown keys get the messages background colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class TypeGroupColorConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            string state = value == null ? string.Empty : value.ToString();
            // The key is split only when the underscore comes after the first character; for
            // "3_Reminder" the index is 1, so the type is "3" and the suffix "Reminder", while a
            // key with a leading underscore or none stays whole with an empty suffix.
            int index = state.IndexOf("_");
            string reference = string.Empty;
            if (index > 0)
            {
                // Everything after the first underscore is kept, so "1_2_x" has suffix "2_x",
                // which does not equal "2" and gives the group colour.
                reference = state.Substring(index + 1);
                state = state.Substring(0, index);
            }
            switch (state)
            {
                case "1": 
                    if (reference == "2")
                    {
                        return ResourceHelper.FindResource<Color>("ColorChannel");
                    }
                    return ResourceHelper.FindResource<Color>("ColorGroup");
                // Type 5 ignores any suffix.
                case "5": 
                    return ResourceHelper.FindResource<Color>("ColorGroupDialog2");
                case "2": 
                    if (reference == "2")
                    {
                        return ResourceHelper.FindResource<Color>("ColorChannel");
                    }
                    return ResourceHelper.FindResource<Color>("ColorMeeting");
                case "3": 
                    // The suffix is compared with the enum member name, so "3_Appointment" matches
                    // but a numeric suffix such as "3_0" does not.
                    if (reference == TaskTypeWFEnum.Appointment.ToString())
                    {
                        return ResourceHelper.FindResource<Color>("ColorTaskAppointment");
                    }
                    if (reference == TaskTypeWFEnum.Reminder.ToString())
                    {
                        return ResourceHelper.FindResource<Color>("ColorTaskReminder");
                    }
                    return ResourceHelper.FindResource<Color>("ColorTask");
                // A non-numeric key; "Profile_x" also lands here because the suffix is split off
                // first.
                case "Profile":
                    return ResourceHelper.FindResource<Color>("ColorProfile");
                // Reached by null, empty or unknown keys and by a key with a leading underscore,
                // such as "_1", which is never split.
                default:
                    return ResourceHelper.FindResource<Color>("MessagesBackgroundColor");
            }
        }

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
