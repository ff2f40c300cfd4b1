/*
 * Shows one of four task lists, one per priority, and updates a title to match. The constructor
 * starts on the first list. The tab command turns its string parameter into a position, and
 * ChangeView sets that list visible and hides the other three. Hiding the page hides all four
 * lists.
 */
using ZaltaZo.Resx;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class PriorityViewModel : BaseViewModel
    {
        private Command _tabSelectedCommand;
        public ICommand TabSelectedCommand
        {
            get
            {
                return _tabSelectedCommand;
            }
        }
        /// <summary>
        /// All four lists are built when the object is created, and each differs only by its
        /// priority state id.
        /// </summary>
        public TasksViewModel Priority1 { get; private set; } = new TasksViewModel(1, PriorityEnum.GetStatePriority1Id(), String.Empty);
        public TasksViewModel Priority2 { get; private set; } = new TasksViewModel(1, PriorityEnum.GetStatePriority2Id(), String.Empty);
        public TasksViewModel Priority3 { get; private set; } = new TasksViewModel(1, PriorityEnum.GetStatePriority3Id(), String.Empty);
        public TasksViewModel Priority4 { get; private set; } = new TasksViewModel(1, PriorityEnum.GetStatePriority4Id(), String.Empty);
        public String TitlePriority
        {
            get { return _titlePriority; }
            set { this.SetPropertyInterface(ref _titlePriority, value, nameof(TitlePriority)); }
        }
        Boolean _isVisibleViewModel = false;
        public Boolean IsVisibleGroupsViewModel
        {
            get { return _isVisibleViewModel; }
            set
            {
                // Setting false hides all four lists. Setting true shows none of them again;
                // visibility comes back only through ChangeView.
                if (value != _isVisibleViewModel)
                {
                    if (!value)
                    {
                        Priority1.IsVisibleViewModel = false;
                        Priority2.IsVisibleViewModel = false;
                        Priority3.IsVisibleViewModel = false;
                        Priority4.IsVisibleViewModel = false;
                    }
                    this.SetPropertyInterface(ref _isVisibleViewModel, value, nameof(IsVisibleGroupsViewModel));
                }
            }
        }

        public String _titlePriority = String.Empty;
        public PriorityViewModel()
        {
            // The tab parameter must be numeric text; for example "2" selects Priority3. A
            // position outside 0 to 3 matches no case and changes nothing.
            _tabSelectedCommand = new Command<String>((p) => ChangeView(Convert.ToInt16(p)));
            Title = AppResources.PriorityTitle;
            ChangeView(0);
        }
        /// <summary>
        /// Forwards unsubscription to each of the four child lists.
        /// </summary>
        public override void UnsubcribedEvents()
        {
            Priority1.UnsubcribedEvents();
            Priority2.UnsubcribedEvents();
            Priority3.UnsubcribedEvents();
            Priority4.UnsubcribedEvents();
        }
        private void ChangeView(Int32 position)
        {
            switch (position)
            {
                case 0:
                    Priority1.IsVisibleViewModel = true;
                    Priority2.IsVisibleViewModel = false;
                    Priority3.IsVisibleViewModel = false;
                    Priority4.IsVisibleViewModel = false;
                    // The title joins two resource strings with ": ", so it follows the app's
                    // language.
                    TitlePriority = AppResources.Priority + ": " + AppResources.Priority1;
                    break;
                case 1:
                    Priority2.IsVisibleViewModel = true;
                    Priority1.IsVisibleViewModel = false;
                    Priority3.IsVisibleViewModel = false;
                    Priority4.IsVisibleViewModel = false;
                    TitlePriority = AppResources.Priority + ": " + AppResources.Priority2;
                    break;
                case 2:
                    Priority3.IsVisibleViewModel = true;
                    Priority2.IsVisibleViewModel = false;
                    Priority1.IsVisibleViewModel = false;
                    Priority4.IsVisibleViewModel = false;
                    TitlePriority = AppResources.Priority + ": " + AppResources.Priority3;
                    break;
                case 3:
                    Priority4.IsVisibleViewModel = true;
                    Priority2.IsVisibleViewModel = false;
                    Priority3.IsVisibleViewModel = false;
                    Priority1.IsVisibleViewModel = false;
                    TitlePriority = AppResources.Priority + ": " + AppResources.Priority4;
                    break;
            }
        }
    }
}
