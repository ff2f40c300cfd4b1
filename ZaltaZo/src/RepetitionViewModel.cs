/*
 * Edits a task's repetition rule and converts it to and from one comma-separated string, whose
 * first field is a RepeatEnum id. Depending on the rule, the string continues with an optional
 * deadline, the personalized unit and interval, and seven weekday flags. The parameterless
 * constructor serves the edit screen. It restores the rule from the shell text parameter through
 * SetInterface, and AcceptAsync validates, re-encodes and broadcasts the result through
 * MessagingCenter. The static helpers build a throwaway instance through the string constructor,
 * which runs the same SetInterface parsing. GetRepetitionText then produces a readable
 * description, and GetDatesRepeat expands the rule into concrete dates up to the deadline. The
 * Set* methods share the list indices, the unit id and the start date that all of these paths
 * read.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Holds the selection state as bindable properties plus two item lists, and exposes static
    /// helpers that reuse the same parsing to describe a rule or expand it into dates.
    /// </summary>
    public class RepetitionViewModel : BaseViewModel
    {
        /// <summary>
        /// Message name under which AcceptAsync sends the (encoded ids, display text) tuple after
        /// navigating back.
        /// </summary>
        public const string SEND_ChangedRepetition = "ChangedRepetition";
        /// <summary>
        /// Largest number of dates GetDatesRepeat accepts before returning an error message; the
        /// generating loops themselves stop at 100 iterations.
        /// </summary>
        public const int COUNT_ACCPETED_REPEAT = 40;

        readonly Command _acceptCommand;
        readonly Command _cancelCommand;
        readonly Command _tappedEveryCommand;
        readonly Command _tappedTypeRepeatCommand;
        private string _everyText = String.Empty;
        private string _typeRepeatText = String.Empty;
        /// <summary>
        /// Duration2Enum id of the personalized unit (days, weeks, months, years, hours or
        /// minutes), written to the encoded string and used to pick the BuildText and
        /// GetDatesRepeat branch.
        /// </summary>
        private string _idTypeRepeat = String.Empty;

        /// <summary>
        /// Command for accepting the repetition
        /// </summary>
        public ICommand NextCommand => _acceptCommand;
        /// <summary>
        /// Command for cancelling the repetition
        /// </summary>
        public ICommand BeforeCommand => _cancelCommand;
        /// <summary>
        /// Command for selecting the repetition interval
        /// </summary>
        public ICommand TappedEveryCommand => _tappedEveryCommand;
        /// <summary>
        /// Command to select a periodic type
        /// </summary>
        public ICommand TappedTypeRepeatCommand => _tappedTypeRepeatCommand;

        /// <summary>
        /// Indicates whether the interval is being selected
        /// </summary>
        private bool _isFocusedEvery;
        /// <summary>
        /// True only while the interval action sheet opened by ChooseEvery is showing.
        /// </summary>
        public bool IsFocusedEvery
        {
            get => _isFocusedEvery;
            set => SetPropertyInterface(ref _isFocusedEvery, value);
        }

        /// <summary>
        /// Indicates if the periodic type is being selected
        /// </summary>
        private bool _isFocusedTypeRepeat;
        /// <summary>
        /// True only while the unit action sheet opened by ChooseTypeRepeat is showing.
        /// </summary>
        public bool IsFocusedTypeRepeat
        {
            get => _isFocusedTypeRepeat;
            set => SetPropertyInterface(ref _isFocusedTypeRepeat, value);
        }

        /// <summary>
        /// Interval text
        /// </summary>
        public string EveryText
        {
            get => _everyText;
            set => SetPropertyInterface(ref _everyText, value);
        }

        /// <summary>
        /// Text of the repetition type
        /// </summary>
        public string TypeRepeatText
        {
            get => _typeRepeatText;
            set => SetPropertyInterface(ref _typeRepeatText, value);
        }


        private bool _isWeek;
        /// <summary>
        /// Set only by SetPersonlizedWeeks; when true, IsValid requires at least one checked day in
        /// DaysList.
        /// </summary>
        public bool IsWeek
        {
            get => _isWeek;
            set => SetPropertyInterface(ref _isWeek, value);
        }

        private DateTime _deadlineDT = DateTime.Today;
        /// <summary>
        /// Repetition end date. Each Set* method resets it to a default relative to _dateStart, and
        /// SetInterface then overwrites it from the encoded string when one is present.
        /// </summary>
        public DateTime DeadlineDT
        {
            get => _deadlineDT;
            set => SetPropertyInterface(ref _deadlineDT, value);
        }
        private bool _isNotNever;
        /// <summary>
        /// When true, the deadline is appended to the encoded string and to the display text, and
        /// IsValid requires it to be later than _dateStart.
        /// </summary>
        public bool IsNotNever
        {
            get => _isNotNever;
            set => SetPropertyInterface(ref _isNotNever, value);
        }

        /// <summary>
        /// Filled by LoadRepetions in a fixed order; the Set* methods and GetDatesRepeat address
        /// entries by index 0 to 5, so that order must not change.
        /// </summary>
        public ObservableCollection<ItemSelected> RepeatList { get; set; } = new ObservableCollection<ItemSelected>();
        /// <summary>
        /// Filled Monday to Sunday by LoadDays; the index doubles as the day offset from Monday in
        /// FirstDayOfWeek and as the position of the weekday flags in the encoded string.
        /// </summary>
        public ObservableCollection<ItemSelected> DaysList { get; set; } = new ObservableCollection<ItemSelected>();

        /// <summary>
        /// Reference date for the default deadlines, for the weekday named in the weekly text and
        /// for the day preselected by SetPersonlizedWeeks.
        /// </summary>
        private DateTime _dateStart = DateTime.Today;

        /// <summary>
        /// Constructor. Set the repetition screen
        /// </summary>
        public RepetitionViewModel()
        {
            _acceptCommand = new Command(async () => await AcceptAsync());
            _cancelCommand = new Command(async () => await CancelAsync());

            // Both lists must be filled before SetInterface, because every Set* method it calls
            // indexes into RepeatList and DaysList.
            LoadRepetions();
            LoadDays();

            _tappedEveryCommand = new Command(async () => await ChooseEvery());
            _tappedTypeRepeatCommand = new Command(async () => await ChooseTypeRepeat());

            // The start date comes from the shell parameter when one was set; otherwise it falls
            // back to today at midnight.
            DateTime? dateTimeParam = AppShellViewModel.GetParameterDateTime();
            if (dateTimeParam == null)
            {
                _dateStart = DateTime.Today;
            }
            else
            {
                _dateStart = (DateTime)dateTimeParam;
            }
            // The encoded rule to edit also arrives through the shell parameter; an empty value
            // selects Never.
            SetInterface(AppShellViewModel.GetParameterTxt());
        }

        /// <summary>
        /// Constructor. Load the given repetition
        /// </summary>
        /// <param name="idRepeat"></param>
        public RepetitionViewModel(string idRepeat)
        {
            // Reads the same shell date parameter as the screen constructor, which is why
            // GetRepetitionText sets that parameter just before constructing.
            _dateStart = AppShellViewModel.GetParameterDateTime() ?? DateTime.Today;
            LoadRepetions();
            LoadDays();
            SetInterface(idRepeat);
        }

        /// <summary>
        /// Upload the possible repetitions
        /// </summary>
        private void LoadRepetions()
        {
            // Index order is Never 0, every day 1, every week 2, every month 3, every year 4,
            // personalized 5; IsChecked starts false and a Set* method later checks exactly one.
            RepeatList.Add(new ItemSelected { Id = RepeatEnum.GetNeverId(), Title = RepeatEnum.GetNeverText(), IsChecked = false, IsSelected = "1" });
            RepeatList.Add(new ItemSelected { Id = RepeatEnum.GetEveryDayId(), Title = RepeatEnum.GetEveryDayText(), IsChecked = false, IsSelected = "1" });
            RepeatList.Add(new ItemSelected { Id = RepeatEnum.GetEveryWeekId(), Title = RepeatEnum.GetEveryWeekText(), IsChecked = false, IsSelected = "1" });
            RepeatList.Add(new ItemSelected { Id = RepeatEnum.GetEveryMonthId(), Title = RepeatEnum.GetEveryMonthText(), IsChecked = false, IsSelected = "1" });
            RepeatList.Add(new ItemSelected { Id = RepeatEnum.GetEveryYearId(), Title = RepeatEnum.GetEveryYearText(), IsChecked = false, IsSelected = "1" });
            RepeatList.Add(new ItemSelected { Id = RepeatEnum.GetPersonalizedId(), Title = RepeatEnum.GetPersonalizedText(), IsChecked = false, IsSelected = "1" });
        }

        /// <summary>
        /// Upload days of week to choose
        /// </summary>
        private void LoadDays()
        {
            // Id is the English DayOfWeek name, Title is the localized name, and DayOfWeekParam
            // lets FirstDayOfWeek and SetPersonlizedWeeks match a date's weekday to an entry.
            DaysList.Add(new ItemSelected { Id = DayOfWeek.Monday.ToString(), Title = AppResources.CalendarMonday2, IsChecked = false, IsSelected = "2", DayOfWeekParam = DayOfWeek.Monday});
            DaysList.Add(new ItemSelected { Id = DayOfWeek.Tuesday.ToString(), Title = AppResources.CalendarTuesday2, IsChecked = false, IsSelected = "2", DayOfWeekParam = DayOfWeek.Tuesday });
            DaysList.Add(new ItemSelected { Id = DayOfWeek.Wednesday.ToString(), Title = AppResources.CalendarWednesday2, IsChecked = false, IsSelected = "2", DayOfWeekParam = DayOfWeek.Wednesday });
            DaysList.Add(new ItemSelected { Id = DayOfWeek.Thursday.ToString(), Title = AppResources.CalendarThursday2, IsChecked = false, IsSelected = "2", DayOfWeekParam = DayOfWeek.Thursday });
            DaysList.Add(new ItemSelected { Id = DayOfWeek.Friday.ToString(), Title = AppResources.CalendarFriday2, IsChecked = false, IsSelected = "2", DayOfWeekParam = DayOfWeek.Friday });
            DaysList.Add(new ItemSelected { Id = DayOfWeek.Saturday.ToString(), Title = AppResources.CalendarSaturday2, IsChecked = false, IsSelected = "2", DayOfWeekParam = DayOfWeek.Saturday });
            DaysList.Add(new ItemSelected { Id = DayOfWeek.Sunday.ToString(), Title = AppResources.CalendarSunday2, IsChecked = false, IsSelected = "2", DayOfWeekParam = DayOfWeek.Sunday });
        }

        /// <summary>
        /// Cancel
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task CancelAsync()
        {
            // Goes back one page without sending any message, so the caller keeps its previous
            // rule.
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Check if data entered are valids
        /// </summary>
        /// <returns>Strings message error or empty</returns>
        private string IsValid()
        {
            string result = String.Empty;

            // Check 1: some repetition must be selected.
            ItemSelected itemSelected = RepeatList.Where(r => r.IsChecked).FirstOrDefault();
            if (itemSelected == null)
            {
                return String.Format(AppResources.FieldRequiredSelect, AppResources.TaskRepeat);
            }

            if (IsNotNever)
            {
                // Check 2: with a deadline, the deadline must be strictly later than the start
                // date, so a deadline equal to the start date is rejected.
                if (DeadlineDT <= _dateStart)
                {
                    return AppResources.RepeatErrorDeadlineGreaterStart;
                }
            }

            if (IsWeek)
            {
                // Check 3: a weekly personalized rule needs at least one checked weekday. The
                // first failing check returns its message, and all checks passing yields the empty
                // string.
                ItemSelected itemSelectedW = DaysList.Where(d => d.IsChecked).FirstOrDefault();
                if (itemSelectedW == null)
                {
                    return String.Format(AppResources.FieldRequiredSelect, AppResources.Day);
                }
            }
            return result;
        }

        /// <summary>
        /// Accept
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task AcceptAsync()
        {
            // Any validation message is shown in a dialog and nothing is encoded or sent.
            string result = IsValid();
            if (!string.IsNullOrEmpty(result))
            {
                DialogService.MessageSimple(Title, result);
                return;
            }

            string ids = String.Empty;

            // First() cannot fail here because IsValid has already rejected the case where no
            // repetition is checked.
            ItemSelected itemSelectedR = RepeatList.Where(s => s.IsChecked).First();
            // A fixed rule is encoded by its own id. A personalized rule replaces the generic
            // personalized id with the id specific to its unit, which is what SetInterface later
            // matches against.
            if (itemSelectedR.Id != RepeatEnum.GetPersonalizedId())
            {
                ids = itemSelectedR.Id;
            }
            else // Setting personalized
            {                
                if (_idTypeRepeat == Duration2Enum.GetDaysId())
                {
                    ids = RepeatEnum.GetPersonalizedDaysId();
                }
                else if (_idTypeRepeat == Duration2Enum.GetWeeksId())
                {
                    ids = RepeatEnum.GetPersonalizedWeeksId();
                }
                else if (_idTypeRepeat == Duration2Enum.GetMonthsId())
                {
                    ids = RepeatEnum.GetPersonalizedMonthsId();
                }
                else if (_idTypeRepeat == Duration2Enum.GetYearsId())
                {
                    ids = RepeatEnum.GetPersonalizedYearsId();
                }
                else if (_idTypeRepeat == Duration2Enum.GetHoursId())
                {
                    ids = RepeatEnum.GetPersonalizedHoursId();
                }
                else if (_idTypeRepeat == Duration2Enum.GetMinutesId())
                {
                    ids = RepeatEnum.GetPersonalizedMinutesId();
                }
            }
            // Field 1 is the deadline, present only when IsNotNever is true, and written in the
            // format that DateText.TextFieldToDate reads back in SetInterface.
            if (IsNotNever)
            {
                ids = ids + "," + DateText.DateTimeToTextField(DeadlineDT);
            }

            // For personalized rules, the unit id and interval follow, for example weeks every 2
            // on Monday and Wednesday gives 11 fields: id, deadline, unit, "2",
            // "1","0","1","0","0","0","0".
            if (itemSelectedR.Id == RepeatEnum.GetPersonalizedId())
            {
                ids = ids + "," + _idTypeRepeat + "," + EveryText;
                // The seven flags follow DaysList order from Monday to Sunday, "1" for checked and
                // "0" otherwise.
                if (_idTypeRepeat == Duration2Enum.GetWeeksId())
                {
                    foreach (ItemSelected item in DaysList)
                    {
                        if (item.IsChecked)
                        {
                            ids = ids + ",1";
                        }
                        else
                        {
                            ids = ids + ",0";
                        }
                    }
                }
            }

            // The text is built from the same state that was just encoded, so the id string and
            // the description sent together match.
            string text = BuildText();

            await Shell.Current.GoToAsync("..");

            // Sent after navigating back; the receiver gets the tuple (ids, text) under
            // SEND_ChangedRepetition.
            MessagingCenter.Send(this, SEND_ChangedRepetition, (ids, text));
        }

        /// <summary>
        /// Set selected options
        /// </summary>
        /// <param name="repeatType"></param>
        private void SetInterface(string repeatType)
        {
            if (string.IsNullOrEmpty(repeatType))
            {
                SetNever();
                return;
            }

            // Field 0 chooses the Set* method; an id that matches none of the branches leaves
            // every RepeatList entry unchecked.
            string[] sValues = repeatType.Split(',');
            if (sValues.Length > 0)
            {
                if (sValues[0] == RepeatEnum.GetNeverId())
                {
                    SetNever();
                }
                else if (sValues[0] == RepeatEnum.GetEveryDayId())
                {
                    SetEveryDay();
                }
                else if (sValues[0] == RepeatEnum.GetEveryWeekId())
                {
                    SetEveryWeek();
                }
                else if (sValues[0] == RepeatEnum.GetEveryMonthId())
                {
                    SetEveryMonth();
                }
                else if (sValues[0] == RepeatEnum.GetEveryYearId())
                {
                    SetEveryYear();
                }
                else if (sValues[0] == RepeatEnum.GetPersonalizedDaysId())
                {
                    SetPersonlizedDays();
                }
                else if (sValues[0] == RepeatEnum.GetPersonalizedWeeksId())
                {
                    SetPersonlizedWeeks();
                }
                else if (sValues[0] == RepeatEnum.GetPersonalizedMonthsId())
                {
                    SetPersonlizedMonths();
                }
                else if (sValues[0] == RepeatEnum.GetPersonalizedYearsId())
                {
                    SetPersonlizedYears();
                }
                else if (sValues[0] == RepeatEnum.GetPersonalizedHoursId())
                {
                    SetPersonlizedHours();
                }
                else if (sValues[0] == RepeatEnum.GetPersonalizedMinutesId())
                {
                    SetPersonlizedMinutes();
                }
            }
            // Field 1 is read as the deadline whenever it exists.
            if (sValues.Length > 1)
            {
                DeadlineDT = DateText.TextFieldToDate(sValues[1]);
            }
            // Fields 2 and 3 are the personalized unit id and the interval text written by
            // AcceptAsync.
            if (sValues.Length > 2)
            {
                _idTypeRepeat = sValues[2];
            }
            if (sValues.Length > 3)
            {
                EveryText = sValues[3];
            }
            // The weekday flags are read only when all 11 fields are present, four leading fields
            // plus seven flags, so the indices i + 4 run from 4 to 10.
            if (sValues.Length > 10)
            {
                for (int i = 0; i < 7; i++)
                {
                    DaysList[i].IsChecked = sValues[i + 4] == "1";
                }
            }
        }

        /// <summary>
        /// Selected/unselected repetition received
        /// </summary>
        /// <param name="idSend"></param>
        public void RepetitionChecked(string idSend)
        {
            foreach (ItemSelected item in RepeatList)
            {
                if (item.Id != idSend)
                {
                    item.IsChecked = false;
                }
            }
            // Each branch returns after applying its defaults; an id that matches none of them
            // only clears the other rows.
            if (idSend == RepeatEnum.GetNeverId())
            {
                SetNever();
                return;
            }
            else if (idSend == RepeatEnum.GetEveryDayId())
            {
                SetEveryDay();
                return;
            }
            if (idSend == RepeatEnum.GetEveryWeekId())
            {
                SetEveryWeek();
                return;
            }
            if (idSend == RepeatEnum.GetEveryMonthId())
            {
                SetEveryMonth();
                return;
            }
            if (idSend == RepeatEnum.GetEveryYearId())
            {
                SetEveryYear();
                return;
            }
            if (idSend == RepeatEnum.GetPersonalizedId()) // Setting personalized - always start the same way: every day   
            {
                SetPersonlizedDays();
            }
        }

        /// <summary>
        /// Choose one number
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task ChooseEvery()
        {
            // The interval offered is limited to 1 to 9, so EveryText always holds a single digit
            // when it comes from this sheet.
            string[] values = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            // The focus flag is raised only while the action sheet is awaited, and lowered once it
            // returns.
            IsFocusedEvery = true;
            string value = await DialogService.MessageActionSheetAsync(AppResources.RepeatEvery, values);
            IsFocusedEvery = false;
            // A null or empty result leaves the current interval unchanged.
            if (!string.IsNullOrEmpty(value))
            {
                EveryText = value;
            }
        }

        /// <summary>
        /// Choose type repetition 
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task ChooseTypeRepeat()
        {
            string[] values = Duration2Enum.GetOptions();
            IsFocusedTypeRepeat = true;
            string value = await DialogService.MessageActionSheetAsync(AppResources.RepeatEvery, values);
            IsFocusedTypeRepeat = false;
            // Nothing happens unless a different unit is chosen, which keeps the current deadline
            // and weekday selection intact when the same unit is picked again.
            if (!string.IsNullOrEmpty(value) && value != TypeRepeatText)
            {
                TypeRepeatText = value;
                // The displayed unit text is mapped back to its Duration2Enum id before the
                // matching Set* method is called.
                _idTypeRepeat = Duration2Enum.GetId(value);
                // The chosen Set* method resets the deadline and weekdays to that unit's defaults.
                // Only SetPersonlizedDays also resets EveryText to "1"; the other units keep the
                // interval already chosen.
                if (_idTypeRepeat == Duration2Enum.GetDaysId())
                {
                    SetPersonlizedDays();
                }
                else if (_idTypeRepeat == Duration2Enum.GetWeeksId())
                {
                    SetPersonlizedWeeks();
                }
                else if (_idTypeRepeat == Duration2Enum.GetMonthsId())
                {
                    SetPersonlizedMonths();
                }
                else if (_idTypeRepeat == Duration2Enum.GetYearsId())
                {
                    SetPersonlizedYears();
                }
                else if (_idTypeRepeat == Duration2Enum.GetHoursId())
                {
                    SetPersonlizedHours();
                }
                else if (_idTypeRepeat == Duration2Enum.GetMinutesId())
                {
                    SetPersonlizedMinutes();
                }
            }
        }

        /// <summary>
        /// Default value, Never
        /// </summary>
        /// <returns></returns>
        public static string GetRepetitionDefault()
        {
            return RepeatEnum.GetNeverId();
        }

        public static string GetRepetitionTextDefault()
        {
            return RepeatEnum.GetNeverText();
        }

        /// <summary>
        /// Converts repetition id to text
        /// </summary>
        /// <param name="idRepetition"></param>
        /// <returns></returns>
        public static string GetRepetitionText(string idRepetition, DateTime? dateStart)
        {
            if (String.IsNullOrEmpty(idRepetition))
            {
                return RepeatEnum.GetNeverText();
            }

            AppShellViewModel.SetParameterDateTime(dateStart);
            RepetitionViewModel viewModelR = new RepetitionViewModel(idRepetition);
            // BuildText relies on a checked repetition, which SetInterface provides whenever field
            // 0 is a known id.
            return viewModelR.BuildText();            
        }

        /// <summary>
        /// Get name of the day of the week
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private string GetDayName(DateTime date)
        {
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    return AppResources.CalendarFriday2.ToLower();
                case DayOfWeek.Monday:
                    return AppResources.CalendarMonday2.ToLower();
                case DayOfWeek.Saturday:
                    return AppResources.CalendarSaturday2.ToLower();
                case DayOfWeek.Sunday:
                    return AppResources.CalendarSunday2.ToLower();
                case DayOfWeek.Thursday:
                    return AppResources.CalendarThursday2.ToLower();
                case DayOfWeek.Tuesday:
                    return AppResources.CalendarTuesday2.ToLower();
                case DayOfWeek.Wednesday:
                    return AppResources.CalendarWednesday2.ToLower();
            }
            return string.Empty;
        }

        /// <summary>
        /// Create the text for the screen using the selected data.
        /// </summary>
        /// <returns></returns>
        private string BuildText()
        {
            // Builds the readable description from the current selection, in the form title or
            // "every N unit", then the selected days for weekly rules, then ". until" plus the
            // deadline when IsNotNever is set.
            string text = String.Empty;

            ItemSelected itemSelectedR = RepeatList.Where(s => s.IsChecked).First();
            if (itemSelectedR.Id != RepeatEnum.GetPersonalizedId())
            {
                if (itemSelectedR.Id == RepeatEnum.GetEveryWeekId())
                {
                    // Names the weekday of _dateStart, so the same rule yields different text for
                    // different start dates.
                    text = itemSelectedR.Title + " (" + GetDayName(_dateStart) + ")"; // Every one week in Friday
                }
                else
                {
                    text = itemSelectedR.Title;
                }                
            }
            else // Personalized
            {
                if (_idTypeRepeat == Duration2Enum.GetDaysId()) // Repeat day(s)
                {                    
                    text = AppResources.RepeatEvery + " " + EveryText + " " + AppResources.RepeatDays.ToLower();
                }
                else if (_idTypeRepeat == Duration2Enum.GetWeeksId()) // Repeat week(s)
                {
                    // Weekly personalized rules use the RepeatEveryF wording and then list the
                    // checked days.
                    text = AppResources.RepeatEveryF + " " + EveryText + " " + AppResources.RepeatWeeks.ToLower() + ": ";
                    string del = string.Empty;
                    foreach (ItemSelected item in DaysList)
                    {
                        if (item.IsChecked)
                        {
                            // Each checked day is shortened to the first two characters of its
                            // localized title and joined with ", ", so each title needs at least
                            // two characters.
                            text = text + del + item.Title.Substring(0, 2);
                            del = ", ";
                        }
                    }
                }
                else if (_idTypeRepeat == Duration2Enum.GetMonthsId()) // Repeat month(s)
                {
                    text = AppResources.RepeatEvery + " " + EveryText + " " + AppResources.RepeatMonths.ToLower();
                }
                else if (_idTypeRepeat == Duration2Enum.GetYearsId()) // Repeat year(s)
                {
                    text = AppResources.RepeatEvery + " " + EveryText + " " + AppResources.RepeatYears.ToLower();
                }
                else if (_idTypeRepeat == Duration2Enum.GetHoursId()) // Repeat hour(s)
                {
                    text = AppResources.RepeatEvery + " " + EveryText + " " + AppResources.Hours.ToLower();
                }
                else if (_idTypeRepeat == Duration2Enum.GetMinutesId()) // Repeat minute(s)
                {
                    text = AppResources.RepeatEvery + " " + EveryText + " " + AppResources.Minutes.ToLower();
                }
            }

            // The deadline suffix is added for every rule type, personalized or not, whenever
            // IsNotNever is true.
            if (IsNotNever)
            {
                text = text + ". " + AppResources.RepeatUntil2 + " " + DateText.ToTextDateTimeComplete(DeadlineDT);
            }

            return text;
        }

        /// <summary>
        /// Setting repetition never
        /// </summary>
        private void SetNever()
        {
            RepeatList[0].IsChecked = true;
            DeadlineDT = DateTime.Today;
            EveryText = "1";
            _idTypeRepeat = Duration2Enum.GetDaysId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = false;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Setting repetition every day
        /// </summary>
        private void SetEveryDay()
        {
            RepeatList[1].IsChecked = true;
            // Every day ends one week after the start by default, for example a start of the 1st
            // gives a deadline of the 8th.
            DeadlineDT = _dateStart.AddDays(7);
            EveryText = "1";
            _idTypeRepeat = Duration2Enum.GetDaysId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Setting repetition every week
        /// </summary>
        private void SetEveryWeek()
        {
            RepeatList[2].IsChecked = true;
            // Every week ends one month after the start, every month ends six months after it, and
            // every year ends three years after it.
            DeadlineDT = _dateStart.AddMonths(1);
            EveryText = "1";
            _idTypeRepeat = Duration2Enum.GetDaysId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Setting repetition every month
        /// </summary>
        private void SetEveryMonth()
        {
            RepeatList[3].IsChecked = true;
            DeadlineDT = _dateStart.AddMonths(6);
            EveryText = "1";
            _idTypeRepeat = Duration2Enum.GetDaysId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Setting repetition every year
        /// </summary>
        private void SetEveryYear()
        {
            RepeatList[4].IsChecked = true;
            DeadlineDT = _dateStart.AddYears(3);
            EveryText = "1";
            _idTypeRepeat = Duration2Enum.GetDaysId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Setting repetition every day
        /// </summary>
        private void SetPersonlizedDays()
        {
            // All the personalized setters check row 5, the personalized entry, and differ only in
            // unit, deadline offset and weekday handling.
            RepeatList[5].IsChecked = true;
            DeadlineDT = _dateStart.AddDays(7);
            // Only this personalized setter resets the interval; changing to any other unit keeps
            // EveryText.
            EveryText = "1";
            _idTypeRepeat = Duration2Enum.GetDaysId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Setting repetition every week
        /// </summary>
        private void SetPersonlizedWeeks()
        {
            // Weekly default: ends one month after the start, with only the start date's weekday
            // checked, for example a start on a Thursday checks only the Thursday entry.
            RepeatList[5].IsChecked = true;
            DeadlineDT = _dateStart.AddMonths(1);
            _idTypeRepeat = Duration2Enum.GetWeeksId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = true;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                if (_dateStart.DayOfWeek == i.DayOfWeekParam)
                {
                    i.IsChecked = true;
                }
                else
                {
                    i.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Setting repetition every month
        /// </summary>
        private void SetPersonlizedMonths()
        {
            RepeatList[5].IsChecked = true;
            DeadlineDT = _dateStart.AddMonths(6);
            _idTypeRepeat = Duration2Enum.GetMonthsId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Setting repetition every year
        /// </summary>
        private void SetPersonlizedYears()
        {
            RepeatList[5].IsChecked = true;
            DeadlineDT = _dateStart.AddYears(3);
            _idTypeRepeat = Duration2Enum.GetYearsId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Setting repetition every hours
        /// </summary>
        private void SetPersonlizedHours()
        {
            RepeatList[5].IsChecked = true;
            // Hourly defaults end one hour after _dateStart and minute defaults end ten minutes
            // after it; both are measured from the start date's time, which is midnight when no
            // date parameter was given.
            DeadlineDT = _dateStart.AddHours(1);
            _idTypeRepeat = Duration2Enum.GetHoursId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Setting repetition every minutes
        /// </summary>
        private void SetPersonlizedMinutes()
        {
            RepeatList[5].IsChecked = true;
            DeadlineDT = _dateStart.AddMinutes(10);
            _idTypeRepeat = Duration2Enum.GetMinutesId();
            TypeRepeatText = Duration2Enum.GetText(_idTypeRepeat);
            IsWeek = false;
            IsNotNever = true;
            foreach (ItemSelected i in DaysList)
            {
                i.IsChecked = false;
            }
        }

        /// <summary>
        /// Get index of day of the week in the list, and the first day of the week for the param day
        /// </summary>
        /// <param name="dateSelected">Param date</param>
        /// <returns>Index in the list and first day of the week</returns>
        private (int pos, DateTime first)FirstDayOfWeek(DateTime dateSelected)
        {
            for (int i = 0; i < DaysList.Count; i++)
            {
                if (DaysList[i].DayOfWeekParam == dateSelected.DayOfWeek)
                {
                    return (i, dateSelected.AddDays(i * (-1)));
                }
            }
            // With the seven entries from LoadDays, every weekday matches, so this fallback is
            // reached only if DaysList no longer holds a matching entry.
            return (-1, dateSelected);
        }

        /// <summary>
        /// Get list of dates of repetitions until the deadline
        /// </summary>
        /// <param name="firstDate"></param>
        /// <param name="idRepeat"></param>
        /// <returns>Message error or empty and list of dates</returns>
        public static (string error, List<DateTime> dates) GetDatesRepeat(DateTime firstDate, string idRepeat)
        {
            string error = string.Empty;
            List<DateTime> dates = new List<DateTime>();

            // An empty rule, like Never below, yields just firstDate.
            if (String.IsNullOrEmpty(idRepeat))
            {
                dates.Add(firstDate);
                return (error, dates);
            }
            
            // The deadline comes from the encoded string when it includes one; otherwise it is the
            // Set* default measured from the shell date parameter.
            RepetitionViewModel viewModelRepeat = new RepetitionViewModel(idRepeat);
            DateTime deadline = viewModelRepeat.DeadlineDT;
            if (viewModelRepeat.RepeatList[0].IsChecked) // Never
            {
                dates.Add(firstDate);
                return (error, dates);
            }

            // A deadline equal to firstDate is accepted and yields a single date.
            if (firstDate > deadline)
            {
                error = AppResources.RepeatErrorDeadlineGreaterStart;
                return (error, dates);
            }

            if (viewModelRepeat.RepeatList[1].IsChecked) // Every day
            {
                // Both ends are included, for example a start on the 1st with a deadline on the
                // 8th gives 7 days and 8 dates. More than 40 days returns an error with no dates.
                double days = (deadline - firstDate).TotalDays;
                if (days > COUNT_ACCPETED_REPEAT)
                {
                    error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                    return (error, dates);
                }
                if (days < 0)
                {
                    error = AppResources.RepeatErrorDeadlineGreaterStart;
                    return (error, dates);
                }

                // When TotalDays has a fraction, the loop stops at the last whole day, for example
                // 7.5 days yields offsets 0 to 7.
                for (int i = 0; i <= days; i++)
                {
                    dates.Add(firstDate.AddDays(i));
                }
                error = String.Empty;
                return (error, dates);
            }

            // Steps 7 days from firstDate itself, not from _dateStart. At most 100 dates are
            // generated, and more than 40 still returns the list together with the error message.
            if (viewModelRepeat.RepeatList[2].IsChecked) // Every week, by deadline
            {
                int count = 0;
                DateTime dateTarget = firstDate;
                while (count < 100 && dateTarget <= deadline)
                {
                    dates.Add(dateTarget);
                    count = count + 1;
                    dateTarget = dateTarget.AddDays(7);
                }
                if (count > COUNT_ACCPETED_REPEAT)
                {
                    error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                }
                return (error, dates);
            }

            if (viewModelRepeat.RepeatList[3].IsChecked) // Every month, by deadline
            {
                int count = 0;
                DateTime dateTarget = firstDate;
                while (count < 100 && dateTarget <= deadline)
                {
                    dates.Add(dateTarget);
                    count = count + 1;
                    // Each date is computed from firstDate rather than from the previous date, so
                    // short months do not shift later dates. For example, from Jan 31 the dates
                    // are Feb 28 or 29, then Mar 31, not Mar 28.
                    dateTarget = firstDate.AddMonths(count);
                }
                if (count > COUNT_ACCPETED_REPEAT)
                {
                    error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                }
                return (error, dates);
            }

            if (viewModelRepeat.RepeatList[4].IsChecked) // Every year
            {
                int count = 0;
                DateTime dateTarget = firstDate;
                while (count < 100 && dateTarget <= deadline)
                {
                    dates.Add(dateTarget);
                    count = count + 1;
                    dateTarget = dateTarget.AddYears(1);
                }
                if (count > COUNT_ACCPETED_REPEAT)
                {
                    error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                }
                return (error, dates);
            }

            // Personalized rules step by EveryText in the stored unit. Convert.ToInt32 throws if
            // EveryText is not numeric, and a unit matching no branch falls through to an empty
            // list with no error.
            if (viewModelRepeat.RepeatList[5].IsChecked) // Personalized
            {
                if (viewModelRepeat._idTypeRepeat == Duration2Enum.GetDaysId()) // Day repeats
                {
                    int count = 0;
                    int increment = Convert.ToInt32(viewModelRepeat.EveryText);
                    DateTime dateTarget = firstDate;
                    while (count < 100 && dateTarget <= deadline)
                    {
                        dates.Add(dateTarget);
                        count = count + 1;
                        dateTarget = dateTarget.AddDays(increment);
                    }
                    if (count > COUNT_ACCPETED_REPEAT)
                    {
                        error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                    }
                    return (error, dates);
                }

                if (viewModelRepeat._idTypeRepeat == Duration2Enum.GetWeeksId()) // Week repeats
                {
                    // firstDate must itself fall on one of the checked weekdays, otherwise
                    // RepeatErrorDay is returned with no dates.
                    ItemSelected itemSelected = viewModelRepeat.DaysList.Where(d => d.IsChecked && d.DayOfWeekParam == firstDate.DayOfWeek).FirstOrDefault();
                    if (itemSelected == null)
                    {
                        error = AppResources.RepeatErrorDay;
                        return (error, dates);                        
                    }

                    int count = 0;
                    int increment = Convert.ToInt32(viewModelRepeat.EveryText);
                    (int ind, DateTime first) firstDayW = viewModelRepeat.FirstDayOfWeek(firstDate);
                    // Starts from Monday of firstDate's week but skips the days before firstDate,
                    // using ind as the starting index in that first week.
                    int ind = firstDayW.ind;
                    DateTime dateTarget = firstDayW.first;
                    while (count < 100 && dateTarget <= deadline)
                    {
                        // The 100 cap is checked once per week, so a started week is always
                        // finished. Example: a Wednesday start with Monday and Wednesday checked
                        // every 2 weeks yields that Wednesday, then Monday and Wednesday two weeks
                        // later.
                        for (int i = ind; i < 7; i++)
                        {
                            DateTime dateTargetW = dateTarget.AddDays(i);
                            if (viewModelRepeat.DaysList[i].IsChecked && dateTargetW <= deadline)
                            {
                                count = count + 1;
                                dates.Add(dateTargetW);
                            }
                        }
                        // Later weeks start from Monday and jump 7 × interval days, so with an
                        // interval of 2 every other week is skipped.
                        ind = 0;
                        dateTarget = dateTarget.AddDays(7 * increment);
                    }
                    if (count > COUNT_ACCPETED_REPEAT)
                    {
                        error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                    }
                    return (error, dates);
                }

                if (viewModelRepeat._idTypeRepeat == Duration2Enum.GetMonthsId()) // Month repeats
                {
                    int count = 0;
                    int increment = Convert.ToInt32(viewModelRepeat.EveryText);
                    DateTime dateTarget = firstDate;
                    while (count < 100 && dateTarget <= deadline)
                    {
                        dates.Add(dateTarget);
                        count = count + 1;
                        dateTarget = dateTarget.AddMonths(increment);
                    }
                    if (count > COUNT_ACCPETED_REPEAT)
                    {
                        error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                    }
                    return (error, dates);
                }

                if (viewModelRepeat._idTypeRepeat == Duration2Enum.GetYearsId()) // Year repeats
                {
                    int count = 0;
                    int increment = Convert.ToInt32(viewModelRepeat.EveryText);
                    DateTime dateTarget = firstDate;
                    while (count < 100 && dateTarget <= deadline)
                    {
                        dates.Add(dateTarget);
                        count = count + 1;
                        dateTarget = dateTarget.AddYears(increment);
                    }
                    if (count > COUNT_ACCPETED_REPEAT)
                    {
                        error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                    }
                    return (error, dates);
                }

                if (viewModelRepeat._idTypeRepeat == Duration2Enum.GetHoursId()) // Hour repeats
                {
                    int count = 0;
                    int increment = Convert.ToInt32(viewModelRepeat.EveryText);
                    DateTime dateTarget = firstDate;
                    while (count < 100 && dateTarget <= deadline)
                    {
                        dates.Add(dateTarget);
                        count = count + 1;
                        dateTarget = dateTarget.AddHours(increment);
                    }
                    if (count > COUNT_ACCPETED_REPEAT)
                    {
                        error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                    }
                    return (error, dates);
                }

                if (viewModelRepeat._idTypeRepeat == Duration2Enum.GetMinutesId()) // Minute repeats
                {
                    int count = 0;
                    int increment = Convert.ToInt32(viewModelRepeat.EveryText);
                    DateTime dateTarget = firstDate;
                    while (count < 100 && dateTarget <= deadline)
                    {
                        dates.Add(dateTarget);
                        count = count + 1;
                        dateTarget = dateTarget.AddMinutes(increment);
                    }
                    if (count > COUNT_ACCPETED_REPEAT)
                    {
                        error = String.Format(AppResources.RepeatErrorPlus100, COUNT_ACCPETED_REPEAT);
                    }
                    return (error, dates);
                }
            }

            // Reached only by a personalized rule whose unit matches no branch, or by a rule with
            // no checked row; it returns the empty error and an empty list.
            return (error, dates);
        }
    }
}
