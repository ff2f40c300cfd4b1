/*
 * Maps a GroupMember's TypeInterfaz string to one of three templates: "1" to normal, "2" to task
 * and "3" to waiting, and any other value to null.
 */
using Xamarin.Forms;

namespace ZaltaZo
{
    public class TypeGroupMemberTemplateSelector : DataTemplateSelector
    {
        public TypeGroupMemberTemplateSelector()
        {
        }

        public DataTemplate NormalDataTemplate { get; set; }

        public DataTemplate TaskDataTemplate { get; set; }

        public DataTemplate WaitingDataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // This is a direct cast, so binding any item that is not a GroupMember throws
            // InvalidCastException.
            var groupMember = (GroupMember)item;
            switch (groupMember.TypeInterfaz)
            {
                case "1":
                    return NormalDataTemplate;
                case "2":
                    return TaskDataTemplate;
                case "3":
                    return WaitingDataTemplate;
                default:
                    return null;
            }
        }
    }
}
