/*
 * Colours a task by its workflow type: appointments and reminders each get their own colour
 * resource, while simple tasks and any other TaskTypeWFEnum value share the plain task colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace ZaltaZo
{
    [ExcludeFromCodeCoverage]
    public class TaskWFColorConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {

            // Unboxing succeeds for a boxed TaskTypeWFEnum or a boxed value of the enum's
            // underlying integer type; null or a string throws.
            TaskTypeWFEnum taskTypeWFEnum = (TaskTypeWFEnum)value;
            switch (taskTypeWFEnum)
            {
                case TaskTypeWFEnum.Appointment:
                    return ResourceHelper.FindResource<Color>("ColorTaskAppointment");
                case TaskTypeWFEnum.SimpleTask:
                    return ResourceHelper.FindResource<Color>("ColorTask");
                case TaskTypeWFEnum.Reminder:
                    return ResourceHelper.FindResource<Color>("ColorTaskReminder");
                // Any other enum value, including a number with no named member, falls back to the
                // same colour as a simple task.
                default:
                    return ResourceHelper.FindResource<Color>("ColorTask");
            }


        }

        /// <summary>
        /// The colour is returned unchanged; no task type is recovered from it.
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
