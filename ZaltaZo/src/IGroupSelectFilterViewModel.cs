/*
 * Holds the state of a search filter page: eight category flags with an IsAll master switch, a
 * start and end date kept both as DateTime? values and as text, an optional topic selection and
 * two person selections. The constructor applies defaults chosen by a TypeSearch code through
 * InitTypeSearch, which ends by rebuilding the readable summary in TextFilters with
 * BuildTextFilters. In interface mode, AcceptFilter parses the date texts, checks their order,
 * rebuilds the summary, navigates back and broadcasts SEND_FILTERSNEW. The topic and person
 * pickers are other Shell pages whose results come back through MessagingCenter messages, handled
 * by TopicsChanged and UpdateContactSelected. IdTypeGroupsSelected turns the flags into a quoted
 * id list.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// ViewModel para elegir grupos
    /// </summary>
    public class IGroupSelectFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Message name sent by AcceptFilter, with this instance as sender, once the filters have
        /// been accepted.
        /// </summary>
        public const string SEND_FILTERSNEW = "SEND_FILTERNEW";

        private bool _isGroup;
        private bool _isContact = false;
        /// <summary>
        /// Category flag; IsContact, IsMeeting, IsAppointment, IsTask, IsReminder, IsPublication
        /// and IsProfile follow the same pattern. The setter does nothing when the value is
        /// unchanged, which also keeps the IsAll cascade from looping back. Setting a flag to true
        /// never turns IsAll on, so IsAll being true implies all eight flags are true, but not the
        /// other way round.
        /// </summary>
        public bool IsGroup
        {
            get { return _isGroup; }
            set
            {
                if (_isGroup != value)
                {
                    SetPropertyInterface(ref  _isGroup, value, nameof(IsGroup));
                    // Clearing a flag while IsAll is on switches IsAll off. IsAll's setter then
                    // pushes false into every flag, so all eight flags end up false, not just this
                    // one.
                    if (!_isGroup && _isAll)
                        IsAll = false;
                }
            }
        }

        public bool IsContact
        {
            get { return _isContact; }
            set
            {
                if (_isContact != value)
                {
                    SetPropertyInterface(ref _isContact, value, nameof(IsContact));
                    if (!_isContact && _isAll)
                        IsAll = false;
                }
            }
        }

        private bool _isMeeting;
        public bool IsMeeting
        {
            get { return _isMeeting; }
            set
            {
                if (_isMeeting != value)
                {
                    SetPropertyInterface(ref _isMeeting, value, nameof(IsMeeting));
                    if (!_isMeeting && _isAll)
                        IsAll = false;
                }
            }
        }

        private bool _isAppointment;
        public bool IsAppointment
        {
            get { return _isAppointment; }
            set
            {
                if (_isAppointment != value)
                {
                    SetPropertyInterface(ref _isAppointment, value, nameof(IsAppointment));
                    if (!_isAppointment && _isAll)
                        IsAll = false;
                }
            }
        }

        private bool _isTask;
        public bool IsTask
        {
            get { return _isTask; }
            set
            {
                if (_isTask != value)
                {
                    SetPropertyInterface(ref _isTask, value, nameof(IsTask));
                    if (!_isTask && _isAll)
                        IsAll = false;
                }
            }
        }

        private bool _isReminder;
        public bool IsReminder
        {
            get { return _isReminder; }
            set
            {
                if (_isReminder != value)
                {
                    SetPropertyInterface(ref _isReminder, value, nameof(IsReminder));
                    if (!_isReminder && _isAll)
                        IsAll = false;
                }
            }
        }


        private bool _isPublication;
        public bool IsPublication
        {
            get { return _isPublication; }
            set
            {
                if (_isPublication != value)
                {
                    SetPropertyInterface(ref _isPublication, value, nameof(IsPublication));
                    if (!_isPublication && _isAll)
                        IsAll = false;
                }
            }
        }

        /// <summary>
        /// Not one of the category flags: IsAll does not touch it, and it does not go through
        /// SetPropertyInterface. IdTypeGroupsSelected reads it to decide whether a publication
        /// filter replaces the id list; InitTypeSearch sets it true only for code "4".
        /// </summary>
        public bool IsFolder { get; set; }

        private bool _isProfile;
        public bool IsProfile
        {
            get { return _isProfile; }
            set
            {
                if (_isProfile != value)
                {
                    SetPropertyInterface(ref _isProfile, value, nameof(IsProfile));
                    if (!_isProfile && _isAll)
                        IsAll = false;
                }
            }
        }

        private bool _isAll;
        /// <summary>
        /// Master switch for the eight category flags; IsFolder is not included.
        /// </summary>
        public bool IsAll
        {
            get { return _isAll; }
            set
            {
                if (_isAll != value)
                {
                    SetPropertyInterface(ref _isAll, value, nameof(IsAll));
                    // Each assignment goes through the flag's own setter. When switching off,
                    // these calls do not re-enter IsAll because _isAll is already false by then.
                    IsGroup = _isAll;
                    IsContact = _isAll;
                    IsMeeting = _isAll;
                    IsAppointment = _isAll;
                    IsTask = _isAll;
                    IsReminder = _isAll;
                    IsProfile = _isAll;
                    IsPublication = _isAll;
                }
            }
        }

        /// <summary>
        /// Parsed bounds used by BuildTextFilters. AcceptFilter rebuilds them from DateStartTxt and
        /// DateEndTxt, so the text fields are the source and these values are derived on accept;
        /// null means no bound on that side.
        /// </summary>
        public DateTime? DateStart { get; set; }
        public DateTime? DateEnd { get; set; }

        private string _dateEndTxt = string.Empty;
        /// <summary>
        /// Text form of the end date as produced by DateText.DateToTextField; an empty string is
        /// read as no end date when AcceptFilter parses it.
        /// </summary>
        public string DateEndTxt
        {
            get { return _dateEndTxt; }
            set
            {
                SetPropertyInterface(ref _dateEndTxt, value, nameof(DateEndTxt));
            }
        }

        private string _dateStartTxt = string.Empty;
        public string DateStartTxt
        {
            get { return _dateStartTxt; }
            set
            {
                SetPropertyInterface(ref _dateStartTxt, value, nameof(DateStartTxt));
            }
        }


        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set
            {
                SetPropertyInterface(ref _name, value, nameof(Name));
            }
        }

        /// <summary>
        /// Label for the group option. BuildTextFilters sets it to AppResources.Group for
        /// TypeSearch "1" and otherwise to GroupOrSubscription, but only when IsGroup is on and
        /// IsAll is off.
        /// </summary>
        private string _groupText = AppResources.GroupOrSubscription;
        public string GroupText
        {
            get { return _groupText; }
            set
            {
                SetPropertyInterface(ref _groupText, value, nameof(GroupText));
            }
        }

        /// <summary>
        /// Topic ids from the topics page, handed back to that page as its parameter by
        /// ChooseTopic; TopicPersonalText holds the matching display text used in the summary.
        /// </summary>
        public string TopicPersonalIds { get; set; } = string.Empty;
        private string _topicPersonalText = string.Empty;
        public string TopicPersonalText
        {
            get { return _topicPersonalText; }
            set
            {
                SetPropertyInterface(ref _topicPersonalText, value, nameof(TopicPersonalText));
            }
        }

        /// <summary>
        /// Multi-line summary of the active filters built by BuildTextFilters; CopyFilter copies it
        /// as is instead of rebuilding it.
        /// </summary>
        private string _textFilters = string.Empty;
        public string TextFilters
        {
            get { return _textFilters; }
            set
            {
                SetPropertyInterface(ref _textFilters, value, nameof(TextFilters));
            }
        }

        /// <summary>
        /// Code that selects the defaults in InitTypeSearch: empty, "1" to "12" and "15" are
        /// handled there, and any other value leaves the defaults untouched. It also picks the
        /// group label in BuildTextFilters.
        /// </summary>
        public string TypeSearch { get; set; } = string.Empty;
 


        /// <summary>
        /// Plain auto-property, unlike the flags; InitTypeSearch turns it off for codes "1", "2",
        /// "3", "4" and "15".
        /// </summary>
        public bool IsPublicationVisible { get; set; } = true;


        #region command buttom
        /// <summary>
        /// Created by the constructor only in interface mode; otherwise these command fields stay
        /// null.
        /// </summary>
        protected Command _nextCommand;
        public ICommand NextCommand => _nextCommand;
        protected Command _beforeCommand;
        public ICommand BeforeCommand => _beforeCommand;
        protected Command _tappedTopicPersonalCommand;
        public ICommand TappedTopicPersonalCommand => _tappedTopicPersonalCommand;
        #endregion

        /// <summary>
        /// Fixed in the constructor. When false, no commands, no delete actions and no
        /// contact-selection subscription are set up.
        /// </summary>
        private readonly bool _isInterface;
        /// <summary>
        /// Both person selections start as placeholders showing SearchChoosePerson.
        /// BuildTextFilters lists a person only once its Key is non-empty.
        /// </summary>
        public UserProfile UserProfileCreatedBy { get; set; } = new UserProfile { Nickname = AppResources.SearchChoosePerson, IsSelected = "2", IsVisibleCancel = false };
        public UserProfile UserProfileAssignedSelected { get; set; } = new UserProfile { Nickname = AppResources.SearchChoosePerson, IsSelected = "2", IsVisibleCancel = false };
        protected Command<string> _openProfileAssignedPageCommand;
        public ICommand OpenProfileAssignedPageCommand => _openProfileAssignedPageCommand;

        /// <summary>
        /// Plain auto-property set true only by code "4" in InitTypeSearch.
        /// </summary>
        public bool IsProfileVisible { get; set; }

        /// <summary>
        /// Which person slot the contact page was opened for: "1" fills UserProfileCreatedBy and
        /// "2" fills UserProfileAssignedSelected. It is set by OpenProfileAssignedPage and read by
        /// UpdateContactSelected.
        /// </summary>
        private string _optionPerson = string.Empty;
        /// <summary>
        /// Wires commands only when isInterface is true, then applies the TypeSearch defaults and
        /// subscribes to messages. TypeSearch must be assigned before InitTypeSearch, which
        /// branches on it.
        /// </summary>
        public IGroupSelectFilterViewModel(string typeSearch,bool isInterface)
        {
            _isInterface = isInterface;
            if (_isInterface)
            {
                _nextCommand = new Command(async () => { await AcceptFilter();  });
                _beforeCommand = new Command(async () => { await Shell.Current.GoToAsync(".."); });
                _tappedTopicPersonalCommand = new Command(async () => { await ChooseTopic(); });
                _openProfileAssignedPageCommand = new Command<string>(async (option) => await OpenProfileAssignedPage(option));

                // Clearing a person restores the placeholder: the key is emptied, the fields are
                // reset by copying a blank UserProfile, the nickname is restored and the cancel
                // button is hidden. TextFilters is not rebuilt here; that happens on accept.
                UserProfileAssignedSelected.DeleteCommand = new Command(() =>
                {
                    UserProfileAssignedSelected.Key = string.Empty;
                    UserProfileAssignedSelected.CopyData(new UserProfile());
                    UserProfileAssignedSelected.Nickname = AppResources.SearchChoosePerson;
                    UserProfileAssignedSelected.IsVisibleCancel = false;
                });
                UserProfileCreatedBy.DeleteCommand = new Command(() =>
                {
                    UserProfileCreatedBy.Key = string.Empty;
                    UserProfileCreatedBy.CopyData(new UserProfile());
                    UserProfileCreatedBy.Nickname = AppResources.SearchChoosePerson;
                    UserProfileCreatedBy.IsVisibleCancel = false;
                });
            }

            TypeSearch = typeSearch;
            InitTypeSearch();
            SubcribedEvents();
        }

        /// <summary>
        /// The contact-selection reply is subscribed only in interface mode, matching the command
        /// that opens the contact page.
        /// </summary>
        override public void SubcribedEvents()
        {
            base.SubcribedEvents();
            if(_isInterface)
                MessagingCenter.Subscribe<object, (string optionPerson, UserProfile userProfileNew)> (this, "SEND_UpdateContactSelected", UpdateContactSelected);

        }
        /// <summary>
        /// Uses the same condition as SubcribedEvents, so only what was added is removed.
        /// </summary>
        override public void UnsubcribedEvents()
        {
            base.UnsubcribedEvents();
            if (_isInterface)
                MessagingCenter.Unsubscribe<object, (string optionPerson, UserProfile userProfileNew)>(this, "SEND_UpdateContactSelected");
        }

        /// <summary>
        /// Applies the defaults for the current TypeSearch and rebuilds TextFilters. On a new
        /// instance every flag starts false, so a branch that does not set IsAll turns on only the
        /// flags it names.
        /// </summary>
        private void InitTypeSearch()
        {

            if (string.IsNullOrEmpty(TypeSearch))
            {
                // Start defaults to three months before today, with no end. DateTime.AddMonths
                // keeps the day of month when it exists and otherwise uses the target month's last
                // day; for example, the 31st moved into a 30-day month becomes the 30th.
                DateStart = DateTime.Today.AddMonths(-3);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                IsAll = true;
                IsFolder = false;
            }
            else if (TypeSearch == "1")
            {
                DateStart = DateTime.Today.AddMonths(-3);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                // Code "1" turns on only the group category, labelled Group rather than
                // GroupOrSubscription, and hides the publication option.
                IsGroup = true;
                IsMeeting = false;
                IsFolder = false;
                IsPublicationVisible = false;
            }
            else if (TypeSearch == "2")
            {
                DateStart = DateTime.Today.AddMonths(-3);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                IsAll = true;
                IsFolder = false;
                IsPublicationVisible = false;
            }
            else if (TypeSearch == "15")
            {
                DateStart = DateTime.Today.AddMonths(-3);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                // IsAll is set false first: if it was on, its setter clears every flag before the
                // two wanted ones are set.
                IsAll = false;
                IsGroup = true;
                IsContact = true;
                IsFolder = false;
                IsPublicationVisible = false;
            }
            else if (TypeSearch == "3")
            {
                DateStart = DateTime.Today.AddMonths(-3);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                IsAll = true;
                IsFolder = false;
                IsPublicationVisible = false;
            }
            else if (TypeSearch == "4")
            {
                // This is the only code that sets IsFolder and shows the profile option. With
                // IsFolder true, IdTypeGroupsSelected never replaces the list with 'Pub'.
                DateStart = DateTime.Today.AddMonths(-3);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                IsAll = true;
                IsProfileVisible = true;
                IsFolder = true;
                IsPublicationVisible = false;
            }
            else if (TypeSearch == "5")
            {
                // Codes "5", "8" and "9" set no dates, so their summary has no date line.
                IsAll = false;
                IsFolder = false;
                IsGroup = true;
                IsContact = true;
            }
            else if (TypeSearch == "6")
            {
                // Codes "6" and "7" use a twelve-month window ending today and fill both the date
                // values and their text fields.
                DateEnd = DateTime.Today;
                DateStart = DateTime.Today.AddMonths(-12);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                DateEndTxt= DateText.DateToTextField(DateEnd.Value);
                IsAll = false;
                IsFolder = false;
                IsAppointment = true;
                IsReminder = true;
                IsTask = true;
            }
            else if (TypeSearch == "7")
            {
                DateEnd = DateTime.Today;
                DateStart = DateTime.Today.AddMonths(-12);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                DateEndTxt = DateText.DateToTextField(DateEnd.Value);
                IsAll = false;
                IsFolder = false;
                IsMeeting = true;
            }
            else if (TypeSearch == "8")
            {
                IsAll = false;
                IsFolder = false;
                IsContact = true;
            }
            else if (TypeSearch == "9")
            {
                IsAll = false;
                IsFolder = false;
                IsGroup = true;
            }
            else if (TypeSearch == "10")
            {
                DateStart = DateTime.Today.AddMonths(-3);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                IsAll = false;
                IsFolder = false;
                IsTask = true;
                IsAppointment = true;
                IsReminder = true;
                IsMeeting = true;
            }
            else if (TypeSearch == "11")
            {
                DateStart = DateTime.Today.AddMonths(-3);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                IsAll = false;
                IsFolder = false;
                IsTask = true;
            }
            else if (TypeSearch == "12") 
            {
                DateStart = DateTime.Today.AddMonths(-3);
                DateStartTxt = DateText.DateToTextField(DateStart.Value);
                IsAll = false;
                IsFolder = false;
                IsPublication = true;
            }

            // The summary is rebuilt from the state just set, so it is ready before any accept.
            TextFilters = BuildTextFilters();
        }

        /// <summary>
        /// Builds the summary in sections joined by Environment.NewLine: categories (or SearchAll),
        /// dates, created-by person, assigned person and topic. sep joins items within a section
        /// with ", ". sepOr is set only after a section has written text, so no section starts with
        /// a blank line. For example, code "15" with its start date gives the GroupOrSubscription
        /// and ContactAPerson labels, a newline, then SearchFrom, ":" and the short date. The
        /// result is empty when nothing is set.
        /// </summary>
        private string BuildTextFilters()
        {
            string text = string.Empty;
            string sep = string.Empty;
            string sepOr = string.Empty;
            if (IsAll)
            {
                text += sep + AppResources.SearchAll;
                sepOr = System.Environment.NewLine;
            }
            else 
            {
                if (IsGroup)
                {
                    // Besides extending the summary, this branch also updates GroupText.
                    if (TypeSearch == "1")
                    {
                        text += sep + AppResources.Group;
                        GroupText = AppResources.Group;
                    }
                    else
                    {
                        text += sep + AppResources.GroupOrSubscription;
                        GroupText = AppResources.GroupOrSubscription;
                    }
                    sep = ", ";
                }

                if (IsContact)
                {
                    text += sep + AppResources.ContactAPerson;
                    sep = ", ";
                }

                if (IsMeeting)
                {
                    text += sep + AppResources.Meeting;
                    sep = ", ";
                }

                if (IsAppointment)
                {
                    text += sep + AppResources.TaskAppointment;
                    sep = ", ";
                }

                if (IsTask)
                {
                    text += sep + AppResources.Task;
                    sep = ", ";
                }
                if (IsReminder)
                {
                    text += sep + AppResources.TaskReminder;
                    sep = ", ";
                }

                if (IsPublication)
                {
                    text += sep + AppResources.Publication;
                    sep = ", ";
                }
                if (IsProfile)
                {
                    text += sep + AppResources.Profile;
                    sep = ", ";
                }

                // sep is non-empty only if at least one category was written, so the next section
                // gets a line break only in that case.
                if (!string.IsNullOrEmpty(sep))
                    sepOr = System.Environment.NewLine;
            }

            // Within the date line, sep restarts empty so the first bound has no leading comma;
            // the From and To parts are joined by ", ".
            if (DateStart.HasValue || DateEnd.HasValue)
            {
                text += sepOr;
                sep = string.Empty;
                if (DateStart.HasValue)
                {
                    text += sep + AppResources.SearchFrom + ":" + DateText.ToTextDateShort(DateStart.Value);
                    sep = ", ";
                }

                if (DateEnd.HasValue)
                {
                    text += sep + AppResources.SearchTo + ":" + DateText.ToTextDateShort(DateEnd.Value);
                }

                sepOr = System.Environment.NewLine;
            }

            // A person is shown only when its Key is non-empty, so the placeholders never appear;
            // DescriptionText supplies the text shown.
            if(!string.IsNullOrEmpty(UserProfileCreatedBy.Key ))
            {
                text += sepOr + $"{AppResources.ContactCreatedBy}: {UserProfileCreatedBy.DescriptionText}";
                sepOr = Environment.NewLine; ;
            }
            if (!string.IsNullOrEmpty(UserProfileAssignedSelected.Key))
            {
                text += sepOr + $"{AppResources.SearchPerson}: {UserProfileAssignedSelected.DescriptionText}";
                sepOr = Environment.NewLine;
            }


            if (!string.IsNullOrEmpty(TopicPersonalText))
            {
                text += sepOr + $"{AppResources.Topic}: {TopicPersonalText}";
                sepOr = Environment.NewLine;
            }

            return text;
        }

        /// <summary>
        /// Handler for the accept command. An empty text field clears that bound; otherwise the
        /// text is parsed with DateText.TextFieldToDate.
        /// </summary>
        private async Task AcceptFilter()
        {
            if (string.IsNullOrEmpty(DateStartTxt))
                DateStart = null;
            else
                DateStart = DateText.TextFieldToDate(DateStartTxt);

            if (string.IsNullOrEmpty(DateEndTxt))
                DateEnd = null;
            else
                DateEnd = DateText.TextFieldToDate(DateEndTxt);


            // Checked only when both bounds exist, and equal dates pass. On failure a message is
            // shown and the method returns, so the page stays open with the new DateStart and
            // DateEnd already stored but TextFilters unchanged.
            if (DateStart.HasValue && DateEnd.HasValue && DateStart.Value > DateEnd.Value)
            {
                DialogService.MessageSimple(AppResources.SearchFilters, AppResources.SearchDatesError);
                return;
            }

            TextFilters = BuildTextFilters();

            // Navigation back is awaited before SEND_FILTERSNEW is sent, so listeners get this
            // instance only after the navigation task completes.
            await Shell.Current.GoToAsync("..");

            MessagingCenter.Send(this, SEND_FILTERSNEW);
        }

        /// <summary>
        /// Copies another instance's filter state into this one, including its already built
        /// TextFilters. TypeSearch, GroupText and the visibility properties are not copied.
        /// </summary>
        public void CopyFilter(IGroupSelectFilterViewModel filters)
        {
            // IsAll must be copied before the single flags, because its setter overwrites all
            // eight and would undo them if set later. Copying a source with IsAll false into a
            // target with IsAll true first clears everything, then restores the source's flags one
            // by one.
            IsAll = filters.IsAll;
            IsGroup = filters.IsGroup;
            IsContact = filters.IsContact;
            IsMeeting = filters.IsMeeting;            
            IsAppointment = filters.IsAppointment;
            IsReminder = filters.IsReminder;
            IsTask = filters.IsTask;
            IsProfile = filters.IsProfile;
            IsPublication = filters.IsPublication;
            IsFolder = filters.IsFolder;
            Name = filters.Name;
            DateEnd = filters.DateEnd;
            DateStart = filters.DateStart;
            DateStartTxt = filters.DateStartTxt;
            DateEndTxt = filters.DateEndTxt;
            TextFilters = filters.TextFilters;
            TopicPersonalIds= filters.TopicPersonalIds;
            TopicPersonalText = filters.TopicPersonalText;
            // The person objects are updated in place through CopyData rather than replaced, so
            // this instance keeps its own UserProfile objects.
            UserProfileAssignedSelected.Key = string.Empty;
            UserProfileAssignedSelected.CopyData(filters.UserProfileAssignedSelected);
            UserProfileCreatedBy.Key=string.Empty;
            UserProfileCreatedBy.CopyData(filters.UserProfileCreatedBy);
        }

        /// <summary>
        /// Resets the dates, name, topic and summary, then reapplies the TypeSearch defaults.
        /// Because InitTypeSearch rebuilds TextFilters, the empty value set here is replaced at
        /// once.
        /// </summary>
        public void CancelFilters()
        {

            //Inicializar los filtros

            IsAll = false;            
            Name = string.Empty;
            DateEnd = null;
            DateStart = null;
            DateStartTxt = string.Empty;
            DateEndTxt = string.Empty;            
            TextFilters = string.Empty;
            TopicPersonalIds= string.Empty;
            TopicPersonalText= string.Empty;
            InitTypeSearch();
        }

        /// <summary>
        /// Maps the flags to a comma-separated list of quoted type ids: group '1', contact '5',
        /// meeting '2' and profile 'Profile'. For example, IsGroup and IsMeeting give "'1', '2'",
        /// and no flags give an empty string.
        /// </summary>
        public string IdTypeGroupsSelected
        {
            get
            {
                string text = string.Empty;
                string sep = string.Empty;
                if (IsGroup)
                {
                    text += sep + "'1'";
                    sep = ", ";
                }
                if (IsContact)
                {
                    text += sep + "'5'";
                    sep = ", ";
                }

                if (IsMeeting)
                {
                    text += sep + "'2'";
                    sep = ", ";
                }

                // Appointment, task and reminder share id '3', which is added once however many of
                // them are on; IsTask plus IsReminder alone yield "'3'".
                if(IsAppointment || IsTask || IsReminder)
                {
                    text += sep + "'3'";
                    sep = ", ";
                }
                if (IsProfile)
                {
                    text += sep + "'Profile'";
                    sep = ", ";
                }
                // A publication filter outside folder mode replaces the whole list instead of
                // appending to it, so the result is just "'Pub'" whatever else is on.
                if (IsPublication && !IsFolder)
                {
                    text = "'Pub'";
                }
                return text;
            }
        }

        /// <summary>
        /// Choose Topic
        /// </summary>
        /// <returns></returns>
        private async Task ChooseTopic()
        {
            // Subscribes before navigating so the topics page's reply reaches TopicsChanged;
            // TopicsChanged removes the subscription on the first reply.
            MessagingCenter.Subscribe<TopicsViewModel, (bool isAccepted, string topicIds, string topicText)>
                (this, "TOPICS_SEND_CHANGED", TopicsChanged);

            // The current topic ids go to the topics page through the shared AppShellViewModel
            // text parameter.
            AppShellViewModel.SetParameterTxt(TopicPersonalIds);
            await Shell.Current.GoToAsync($"{nameof(TopicsSelectPage)}");
        }

        /// <summary>
        /// Handles the single reply from the topics page.
        /// </summary>
        private void TopicsChanged(TopicsViewModel topics, (bool isAccepted, string topicIds, string topicText) result) 
        {
            // Unsubscribes before checking the result, so a cancelled selection also ends the
            // subscription.
            MessagingCenter.Unsubscribe<TopicsViewModel, (bool isAccepted, string topicIds, string topicText)>
                (this, "TOPICS_SEND_CHANGED");
            // On accept, both the ids and the text are replaced. TextFilters is not rebuilt here
            // and shows the new topic only after AcceptFilter.
            if (!result.isAccepted)
                return;
            TopicPersonalIds =  result.topicIds;
            TopicPersonalText = result.topicText;
        }

        /// <summary>
        /// Records which person slot is being chosen and clears the shared AppShellViewModel object
        /// parameter and group before opening the contact page. The reply arrives through the
        /// SEND_UpdateContactSelected subscription.
        /// </summary>
        private async Task OpenProfileAssignedPage(string option)
        {
            //option=1 Person that created the publication
            //option=2 Person selected in the origin, assigned to
            _optionPerson=option;
            AppShellViewModel.SetParameterObject(null);
            AppShellViewModel.SetGroup(string.Empty, string.Empty, string.Empty);

            await Shell.Current.GoToAsync($"{nameof(ZaltaZo.ContactSelectPage)}");
        }
        /// <summary>
        /// Picks the slot from the _optionPerson stored when the page was opened; the optionPerson
        /// in the message tuple is not read. A reply with the same key as the current selection, or
        /// any option other than "1" or "2", changes nothing.
        /// </summary>
        private void UpdateContactSelected(object obj, (string optionPerson, UserProfile userProfileNew) args) 
        {
            // The key is emptied before CopyData, as in the delete commands, and the cancel button
            // shows only when the copied profile has a key.
            if (_optionPerson == "1" && UserProfileCreatedBy.Key != args.userProfileNew.Key)
            {
                UserProfileCreatedBy.Key = String.Empty;
                UserProfileCreatedBy.CopyData(args.userProfileNew);
                UserProfileCreatedBy.IsVisibleCancel = !string.IsNullOrEmpty(UserProfileCreatedBy.Key);
            } else if (_optionPerson == "2" && UserProfileAssignedSelected.Key != args.userProfileNew.Key)
            {
                UserProfileAssignedSelected.Key = String.Empty;
                UserProfileAssignedSelected.CopyData(args.userProfileNew);
                UserProfileAssignedSelected.IsVisibleCancel = !string.IsNullOrEmpty(UserProfileAssignedSelected.Key);
            }

        }
    }

}
