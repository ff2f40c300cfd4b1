/*
 * Wraps a GroupMembersViewModel for a group and adds a member count that is fetched lazily. The
 * first time the view model becomes visible, it also makes the members view visible and starts the
 * count request on a background task. When the count arrives, a change notification for
 * CountMembers refreshes the displayed text.
 */
using System;
using System.Threading.Tasks;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class SubscriptionMembersViewModel : BaseViewModel
    {

        public string CountMembers
        {
            get => string.Format(AppResources.SubscriptionTotalMembers, _countMembers);
        }

        public bool IsVisibleViewModel 
        { 
            get => _isVisibleViewModel; 
            set
            {
                SetPropertyInterface(ref _isVisibleViewModel, value);
                if (_isVisibleViewModel)
                {
                    GroupMembers.IsVisibleViewModel = true;
                    if (_countMembers == -1)
                    {                                                    
                        _ = Task.Run(UpdateCountMembers);
                    }
                }
            }
        }

        private bool _isVisibleViewModel;

        /// <summary>
        /// -1 marks a count not yet fetched. While the value stays -1, for example after a failed
        /// request, each switch to visible starts a new fetch, and the text shows -1.
        /// </summary>
        private int _countMembers = -1;

        private IGroup Group { get; set; }

        public GroupMembersViewModel GroupMembers { get; set; }

        public SubscriptionMembersViewModel (IGroup group)
        {
            Group = group;
            GroupMembers = new GroupMembersViewModel(Group , true);
        }

        public async Task UpdateCountMembers()
        {
            try
            {
                // The server result is converted with Convert.ToInt32; an exception there keeps
                // the old value, and no notification is sent.
                _countMembers = Convert.ToInt32(await _dataRest.GetCountMembers(Group.KeyMembers));
                NotifyPropertyChanged(nameof(CountMembers));
            }
            catch 
            (Exception)
            {
            }
        }
    }
}
