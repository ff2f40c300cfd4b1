/*
 * Provides static helpers for the dialog-group list. One routes a tapped group to its chat page or
 * its invitation page, depending on whether it is accepted. The other fills its display fields.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class GroupDialog2sViewModel
    {
        public static async Task SelectedItemAction(GroupDialog2 group)
        {
            // The group is stored in the shell before navigating, and both target view models read
            // it back with GetGroup in their constructors.
            AppShellViewModel.SetGroup(group.IdTypeGroup, group.KeyGroup, string.Empty);
            if (group.Accepted)
            {
                await Shell.Current.GoToAsync("GroupDialog2Page");
            }
            else
            {
                await Shell.Current.GoToAsync("GroupDialog2InvitationPage");
            }

        }

        public static void SetInterfaceGroup(IDataService ds, GroupDialog2 item)
        {
            // The last-message text stays empty when the group has no last-message date.
            if (item.DateLastMessage.HasValue)
            {
                item.DateLastMessageText = DateText.ToTextDateTime(item.DateLastMessage.Value);
            }
            else
            {
                item.DateLastMessageText = string.Empty;
            }

            
            item.SetData(ds);

        }

    }
}
