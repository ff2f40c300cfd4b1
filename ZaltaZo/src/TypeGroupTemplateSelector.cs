/*
 * Picks the row template for a mixed grouped list by reading each item's IdTypeGroup code. This
 * lets one list show date headers, groups, meetings, tasks, contacts and folders. The six template
 * properties are assigned from outside, and any left unassigned gives null for its rows.
 */
using Xamarin.Forms;

namespace ZaltaZo
{
    public class TypeGroupTemplateSelector : DataTemplateSelector
    {
        public TypeGroupTemplateSelector()
        {
        }

        public DataTemplate DateTemplate { get; set; }

        public DataTemplate GroupDataTemplate { get; set; }

        public DataTemplate MeetingDataTemplate { get; set; }

        public DataTemplate TaskDataTemplate { get; set; }

        public DataTemplate GroupDialog2DataTemplate { get; set; }

        public DataTemplate FolderDataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // IdTypeGroup codes: "0" date header, "1" group, "2" meeting, "3" task, "4" folder,
            // "5" dialog. Unknown codes return null.
            var group = (IGroup)item;
            // Each item must be non-null and implement IGroup: the cast throws on any other type,
            // and reading IdTypeGroup throws on null.
            switch (group.IdTypeGroup)
            {
                case "0":
                    return DateTemplate;
                case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                    return GroupDataTemplate;
                case GroupBaseObj.TYPEGROUP_MEETING:
                    return MeetingDataTemplate;
                case GroupBaseObj.TYPEGROUP_TASK:
                    return TaskDataTemplate;
                // The contact type gets the dialog template, since there is no contact-specific
                // template.
                case GroupBaseObj.TYPEGROUP_CONTACT:
                    return GroupDialog2DataTemplate;
                case GroupBaseObj.TYPEGROUP_FOLDER:
                    return FolderDataTemplate;
                default:
                    return null;
            }
        }
    }
}
