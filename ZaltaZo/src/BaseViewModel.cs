/*
 * Base view models shared by the screens. BaseViewModel resolves the local data service and the
 * REST service through DependencyService when each instance is created, and exposes a title, a
 * busy flag with its inverse, and an empty-list message. BaseViewModelList adds pull-to-refresh
 * and a selection flow: the selected item is marked "3", the subclass action runs, the item's
 * saved colour state is restored and the selection is cleared. CalendarGeneralViewModel switches
 * between a month view model and a week view model by tab position.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// BaseViewModel herede de ObservableObject()
    /// </summary>
    public class BaseViewModel : ObservableObject, IPageViewModel
    {
        /// <summary>
        /// Resolved at field initialisation, before any subclass constructor body runs, so derived
        /// constructors can already use both services.
        /// </summary>
        protected IDataService _dataService = DependencyService.Get<IDataService>();
        protected IDataREST _dataRest = DependencyService.Get<IDataREST>();
        /// <summary>
        /// Obtiene el servicio de datos de REST: BBDD remoto web service
        /// </summary>
        public IDataREST DataRESTObj { get { return _dataRest; } }
        private string _title = string.Empty;
        private bool _isBusy;
        /// <summary>
        /// (p)Titulo de la vista del model: base.Title = "Text";
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { SetPropertyInterface(ref _title, value); }
        }
        /// <summary>
        /// (p)Indica si el model esta con busy, ej base.IsBusy = true;
        /// </summary>
        public virtual bool IsBusy
        {
            get
            { return _isBusy; }
            set
            {
                // The property-changed notifications are raised only on a real change, and
                // IsEnabled is raised along with IsBusy so bindings to either stay in step.
                if (value != _isBusy)
                {
                    SetProperty(ref _isBusy, value);
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }
        /// <summary>
        /// (p), Lo mismo que IsBusy
        /// </summary>
        public bool IsEnabled { get { return !_isBusy; } }
        /// <summary>
        /// (m) UnsubcribedEvents() : método Virtual lo sobre lleva la pagina
        /// </summary>
        public virtual void UnsubcribedEvents() { }
        /// <summary>
        /// (m) SubcribedEvents() : método Virtual lo sobre lleva la pagina
        /// </summary>
        public virtual void SubcribedEvents() { }
        private string _emptyList = string.Empty;
        /// <summary>
        /// EmptyList
        /// </summary>
        public string EmptyList { get { return _emptyList; } set { SetPropertyInterface(ref _emptyList, value); } }
        /// <summary>
        /// LoadEmptyList()
        /// </summary>
        public void LoadEmptyList()
        {
            // A text that is already set is kept, so a screen-specific message set earlier is not
            // replaced by the generic one.
            if (string.IsNullOrEmpty(_emptyList))
            {
                EmptyList = Resx.AppResources.GroupsListEmpty;
            }
        }
    }

    /// <summary>
    /// BaseViewModelList
    /// </summary>
    public class BaseViewModelList : BaseViewModel
    {
        #region Refresh & Selected...
        private bool _isRefreshing;
        private Command _refreshCommand;
        #region Refresh...
        /// <summary>
        /// IsRefreshing
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetPropertyInterface(ref _isRefreshing, value); }
        }
        /// <summary>
        /// RefreshCommand
        /// </summary>
        public Command RefreshCommand
        {
            get
            {
                if (_refreshCommand == null)
                {
                    // Created on first access. Refreshing only ends the indicator, and derived
                    // classes do no loading through this command.
                    _refreshCommand = new Command(() => { OnRefresh(); });
                }
                return _refreshCommand;
            }
        }
        private void OnRefresh()
        {
            IsRefreshing = false;
        }
        #endregion
        #region Selected...
        private string _isSelected = "1"; // 1: no seleccionado, 2: seleccionado, 3: seleccionado con marca ListView.ItemSelected
        /// <summary>
        /// IsSelected
        /// </summary>
        public string IsSelected
        {
            get { return _isSelected; }
            set { SetPropertyInterface(ref _isSelected, value); }
        }
        protected ISelected _selectedItem;
        /// <summary>
        /// SelectedItem
        /// </summary>
        public ISelected SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetPropertyInterface(ref _selectedItem, value);
                // Selecting an item switches it to state "3", and SelectedActionAsync later
                // restores its normal value from IsSelectedItem.
                if (_selectedItem != null && _selectedItem.IsSelected != "3")
                {
                    _selectedItem.IsSelected = "3";
                };
            }
        }
        /// <summary>
        /// OnSelected...
        /// </summary>
        /// <returns></returns>
        public virtual async Task SelectedItemAction()
        {
            await Task.CompletedTask;
        }
        public virtual void SelectedItemException()
        {

        }
        private ICommand _itemSelectedCommand;
        public ICommand ItemSelectedCommand
        {
            get
            {
                if (_itemSelectedCommand == null)
                {
                    _itemSelectedCommand = new Command(async () => await SelectedActionAsync());
                }
                return _itemSelectedCommand;
            }

        }
        /// <summary>
        /// SelectedActionAsync o ItemSelectedCommand
        /// </summary>
        /// <returns></returns>
        public async Task SelectedActionAsync()
        {
            if (SelectedItem == null)
            {
                return;
            }
            // Any exception from the subclass action is caught and passed to
            // SelectedItemException, so the restore and the clearing below always run.
            try
            {
                await SelectedItemAction();
            }
            catch (System.Exception)
            {
                SelectedItemException();
            }
            _selectedItem.IsSelected = _selectedItem.IsSelectedItem;
            // Clearing the selection lets the same item be tapped again and fire the command once
            // more.
            SelectedItem = null;
        }
        /// <summary>
        /// ResetColor()
        /// </summary>
        /// <param name="collection"></param>
        public void ResetColor(System.Collections.Generic.IEnumerable<ISelected> collection)
        {
            // Gives alternating row states starting with "1". Three items get "1", "2", "1", and
            // IsSelectedItem keeps the value to restore after a selection.
            string next = "1";
            foreach (ISelected viewModal in collection)
            {
                viewModal.IsSelected = next;
                viewModal.IsSelectedItem = next;
                if (next == "1")
                {
                    next = "2";
                }
                else
                {
                    next = "1";
                }
            }
        }
        /// <summary>
        /// ResetColorUP(), de user profile, asignado a un sub tipo
        /// </summary>
        /// <param name="collection"></param>
        public void ResetColorUP(System.Collections.Generic.IEnumerable<UserProfile> collection)
        {
            // Starting at "2" makes the first item flip to "1". The state flips only when KeyUser
            // changes, so for keys A, A, B the rows get "1", "1", "2". Rows of the same user are
            // expected to be adjacent.
            string next = "2";
            UserProfile previousVm = null;
            foreach (UserProfile viewModal in collection)
            {
                if (previousVm == null || previousVm.KeyUser != viewModal.KeyUser)
                {
                    if (next == "1")
                    {
                        next = "2";
                    }
                    else
                    {
                        next = "1";
                    }
                }
                viewModal.IsSelected = next;
                viewModal.IsSelectedItem = next;
                previousVm = viewModal;
            }
        }
        #endregion
        #endregion
    }
    /// <summary>
    /// CalendarGeneralViewModel
    /// </summary>
    public class CalendarGeneralViewModel : BaseViewModel
    {
        private Command _tabSelectedCommand; public System.Windows.Input.ICommand TabSelectedCommand { get { return _tabSelectedCommand; } }
        private Command _newCommand; public System.Windows.Input.ICommand NewCommand { get { return _newCommand; } }
        /// <summary>
        /// CalendarViewModel ForMonth
        /// </summary>
        public CalendarViewModel ForMonth { get; private set; } = new CalendarViewModel(1);
        /// <summary>
        /// CalendarViewModel ForWeek
        /// </summary>
        public CalendarViewModel ForWeek { get; private set; } = new CalendarViewModel(2);
        private int _positionNow = -1;
        /// <summary>
        /// Constructor CalendarGeneralViewModel
        /// </summary>
        public CalendarGeneralViewModel()
        {
            // The tab parameter arrives as a string and is converted to a number; only positions 0
            // and 1 change the view.
            _tabSelectedCommand = new Command<string>((string p) => { ChangeView(Convert.ToInt16(p)); });
            _newCommand = new Command(async () => { await NewObject(); });
            Title = Resx.AppResources.Calendar;
            // The screen opens on position 1, which shows the week view.
            _positionNow = 1;
            ChangeView(_positionNow);
        }
        /// <summary>
        /// UnsubcribedEvents()
        /// </summary>
        public override void UnsubcribedEvents()
        {
            ForMonth.UnsubcribedEvents();
            ForWeek.UnsubcribedEvents();
        }
        /// <summary>
        /// ChangeView()
        /// </summary>
        /// <param name="position"></param>
        private void ChangeView(int position)
        {
            _positionNow = position;
            switch (position)
            {
                case 0:
                    {
                        ForMonth.IsVisibleViewModel = true;
                        ForWeek.IsVisibleViewModel = false;
                        // Only the month view is refreshed when its tab is chosen; the week view
                        // is just made visible.
                        ForMonth.RefreshView(null);
                        break;
                    }
                case 1:
                    {
                        ForWeek.IsVisibleViewModel = true;
                        ForMonth.IsVisibleViewModel = false;
                        break;
                    }
            }
        }
        private async Task NewObject()
        {
            // Fixed values are set on the shell before navigating, so the new-group page reads
            // them as its parameters.
            AppShellViewModel.SetCountClose(2);
            AppShellViewModel.SetGroup("2", string.Empty, string.Empty);
            await Shell.Current.GoToAsync("NewGroupPage");
        }
    }
}
