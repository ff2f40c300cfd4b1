/*
 * Helpers for group lists: routing a tapped group to the right page, and filling a group's display
 * fields.
 */
using ZaltaZo.Resx;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class GroupsViewModel
    {
        /// <summary>
        /// Sets the shell's group context, then opens the group page or the subscription page for
        /// TypeGroup 1 or 2. Each choice goes to its invitation page while the group is not
        /// accepted. Other types only set the context.
        /// </summary>
        public static async Task SelectedItemAction(Group group)
        {
            AppShellViewModel.SetGroup(group.IdTypeGroup, group.KeyGroup, string.Empty);
            if (group.TypeGroup == 1)
            {
                if (group.Accepted)
                    await Shell.Current.GoToAsync(nameof(GroupPage));
                else
                    await Shell.Current.GoToAsync(nameof(GroupInvitationPage));
            }
            else if (group.TypeGroup == 2)
            {
                if (group.Accepted)
                    await Shell.Current.GoToAsync(nameof(SubscriptionPage));
                else
                    await Shell.Current.GoToAsync(nameof(SubscriptionInvitationPage));

            }
        }
        /// <summary>
        /// Assigns the local photo and formats the last message date. When there is no date the
        /// text is empty, so old text is not left behind.
        /// </summary>
        public static void SetInterfaceGroup(IDataService ds, Group item)
        {
            item.AssignPhotoGroupLocal(false);
            if (item.DateLastMessage != null)
                item.DateLastMessageText = DateText.ToTextDateTime(item.DateLastMessage.Value);
            else
                item.DateLastMessageText = string.Empty;
        }
    }
}
