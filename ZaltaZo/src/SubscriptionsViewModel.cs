/*
 * Holds the current user's inbox list and a command that opens the group edition page for a new
 * group. The inbox is built from fixed arguments plus the key of the current user read from the
 * shared database instance.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class SubscriptionsViewModel
    {
        protected Command _createCommand;

        public InboxViewModel Inbox { get; set; }

        public ICommand CreateCommand
        {
            get { return _createCommand; }
        }
        public SubscriptionsViewModel()
        {
            _createCommand = new Command(async () => await NewGroup());
            Inbox = new InboxViewModel ("1" , string.Empty , string.Empty , 0 , false , 2 , AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser);
        }

        private async Task NewGroup()
        {
            // Passes 1 to SetCountClose here, where SubscriptionJoinViewModel passes 3 for the
            // same page.
            AppShellViewModel.SetCountClose (1);                            
            AppShellViewModel.SetGroup ("1" , string.Empty , string.Empty);
            await Shell.Current.GoToAsync($"{nameof (SubscriptionEditionPage)}");
        }
    }
}
