/*
 * Edits the application settings on a settings page and saves them. The constructor reads the
 * settings twice from the data service: one copy is kept as a baseline and the other, Setting, is
 * edited by the page. Each picker command opens an action sheet and writes the chosen text and its
 * id into Setting only when the choice differs. Alarm choices are made on a separate page, and the
 * result comes back through the "ChangedAlarms" message, tagged by which of the four alarm kinds
 * was opened. SaveSettings validates, sends notification and mail changes to the server, stores
 * the settings locally if any compared field changed, navigates back and announces selected
 * changes.
 */
using Newtonsoft.Json;
using ZaltaZo.Resx;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class SettingViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised only by ChooseSizeFontChat after a different size has been picked, with null
        /// event arguments.
        /// </summary>
        public event EventHandler SizeFontChatChanged;
        /// <summary>
        /// Message name that SaveSettings sends after navigating back, when the inbox day count,
        /// chat font size or default page changed.
        /// </summary>
        public const string SEND_SettingUpdate = "SettingUpdate";

        #region Properties

        #region Especificas do App
        /// <summary>
        /// Set to true while the font size action sheet is open and back to false once it returns;
        /// the other IsFocused flags follow the same pattern for their own pickers.
        /// </summary>
        private bool _isFocusedSizeFontChat;
        public bool IsFocusedSizeFontChat
        {
            get => _isFocusedSizeFontChat;
            set => SetPropertyInterface(ref _isFocusedSizeFontChat, value);
        }


        protected Command _tappedSizeFontChatCommand;
        public ICommand TappedSizeFontChatCommand => _tappedSizeFontChatCommand;

        private bool _isFocusedDefaultPage;
        public bool IsFocusedDefaultPage
        {
            get => _isFocusedDefaultPage;
            set => SetPropertyInterface(ref _isFocusedDefaultPage, value);
        }


        private bool _isFocusedPageExtra;
        public bool IsFocusedPageExtra
        {
            get => _isFocusedPageExtra;
            set => SetPropertyInterface(ref _isFocusedPageExtra, value);
        }


        private string _token = string.Empty;
        public string Token
        {
            get => _token;
            set => SetProperty(ref _token, value);
        }

        private string _sound = string.Empty;
        public string Sound
        {
            get => _sound;
            set => SetProperty(ref _sound, value);
        }


        private bool _isFocusedToken;
        public bool IsFocusedToken
        {
            get => _isFocusedToken;
            set => SetPropertyInterface(ref _isFocusedToken, value);
        }

        private bool _isFocusedSound;
        public bool IsFocusedSound
        {
            get => _isFocusedSound;
            set => SetPropertyInterface(ref _isFocusedSound, value);
        }

        private bool _isFocusedReminderDefaultDate;
        public bool IsFocusedReminderDefaultDate
        {
            get => _isFocusedReminderDefaultDate;
            set => SetPropertyInterface(ref _isFocusedReminderDefaultDate, value);
        }



        /// <summary>
        /// The token field is read-only on every platform except Android.
        /// </summary>
        public bool IsReadOnlyToken => Device.RuntimePlatform != Device.Android;

        protected Command _tappedTokenCommand;
        public ICommand TappedTokenCommand => _tappedTokenCommand;

        protected Command _tappedDefaultPageCommand;
        public ICommand TappedDefaultPageCommand => _tappedDefaultPageCommand;

        protected Command _tappedPageExtraCommand;
        public ICommand TappedPageExtraCommand => _tappedPageExtraCommand;

        protected Command _tappedSoundCommand;
        public ICommand TappedSoundCommand => _tappedSoundCommand;

        /// <summary>
        /// Setting is the copy that the pickers, the alarm results and the bindings change, and
        /// that SaveSettings stores. Message is a fixed sample chat message built once in the
        /// constructor.
        /// </summary>
        public SettingApp Setting { get; private set; }
        public Message Message { get; private set; }

        protected Command _saveCommand;
        public ICommand SaveCommand => _saveCommand;

        #endregion

        /// <summary>
        /// Result of a separate GetSettingApp call made at construction. SaveSettings compares it
        /// field by field with Setting to decide what to send, store and announce.
        /// </summary>
        private SettingApp _settingBefore;


        protected Command _tappedAlarmsMeetingCommand;
        public ICommand TappedAlarmsMeetingCommand => _tappedAlarmsMeetingCommand;
        protected Command _tappedAlarmsAppointmentCommand;
        public ICommand TappedAlarmsAppointmentCommand => _tappedAlarmsAppointmentCommand;
        protected Command _tappedAlarmsTaskCommand;
        public ICommand TappedAlarmsTaskCommand => _tappedAlarmsTaskCommand;
        protected Command _tappedAlarmsReminderCommand;
        public ICommand TappedAlarmsReminderCommand => _tappedAlarmsReminderCommand;
        protected Command _tappedReminderDateTimeDefaultCommand;
        public ICommand TappedReminderDateTimeDefaultCommand => _tappedReminderDateTimeDefaultCommand;

        /// <summary>
        /// Records which alarm list OpenAlarms opened: 1 meeting, 2 appointment, 3 task, 4
        /// reminder. AlarmsChanged uses it and then resets it to 0.
        /// </summary>
        private int _typeAlarmCall;
        #endregion

        public SettingViewModel()
        {
            Title = AppResources.Setting;

            _settingBefore = _dataService.GetSettingApp();
            Setting = _dataService.GetSettingApp();
            // Derives display texts from the stored ids. InboxCountDaysText is the editable string
            // form (30 becomes "30"), which IsValid and SaveSettings parse back to a number.
            Setting.SizeFontChatText = SizeEnum.GetText(Setting.SizeFontChat);
            Setting.InboxCountDaysText = Setting.InboxCountDays.ToString();
            Setting.DefaultPageText = PageEnum.GetText(Setting.DefaultPage);
            Setting.PageExtraText = PageEnum.GetText(Setting.PageExtra);
            Sound = AlarmSoundEnum.GetText(Setting.ChannelId);

            // The sample message is authored by the automatic user profile and stamped with the
            // current time.
            UserProfile user = DataServiceUserProfile.USER_AUTOMATIC;
            Message = new Message
                        {
                            Body = AppResources.SettingMessageTextExample,
                            IsForward = false,
                            IsFirstMessage = true,
                            IsVisibleAuthor = false,
                            IdTypeGroup = GroupBaseObj.TYPEGROUP_NORMALGROUP,
                            When = DateText.ToTextTime(DateTime.Now),
                            AuthorText = user.Nickname,
                            KeyUserAuthor = user.KeyUser
                        };

            // Each alarm kind keeps its ids as a string, and the matching text is built from those
            // ids for display.
            Setting.AlarmsMeetingText = AlarmsViewModel.AlarmsText(Setting.AlarmsMeetingIds);
            Setting.AlarmsAppointmentText = AlarmsViewModel.AlarmsText(Setting.AlarmsAppointmentIds);
            Setting.AlarmsTaskText = AlarmsViewModel.AlarmsText(Setting.AlarmsTaskIds);
            Setting.AlarmsReminderText = AlarmsViewModel.AlarmsText(Setting.AlarmsReminderIds);

            Setting.ReminderDateTimeDefaultText = DateTimeDefaultEnum.GetText(Setting.ReminderDateTimeDefaultId);


            _tappedSizeFontChatCommand = new Command(async () => await ChooseSizeFontChat());

            _saveCommand = new Command(async () => await SaveSettings());

            _tappedDefaultPageCommand = new Command(async () => await ChooseDefaultPage());

            _tappedPageExtraCommand = new Command(async () => await ChoosePageExtra());

            _tappedTokenCommand = new Command(async () => await TokenDetails());

            _tappedSoundCommand = new Command(async () => await ChooseSound());

            // The lambdas read the alarm ids when the command runs, so after an earlier
            // AlarmsChanged update the new ids are passed to the alarms page.
            _tappedAlarmsMeetingCommand = new Command(async () => await OpenAlarms(1, Setting.AlarmsMeetingIds));
            _tappedAlarmsAppointmentCommand = new Command(async () => await OpenAlarms(2, Setting.AlarmsAppointmentIds));
            _tappedAlarmsTaskCommand = new Command(async () => await OpenAlarms(3, Setting.AlarmsTaskIds));
            _tappedAlarmsReminderCommand = new Command(async () => await OpenAlarms(4, Setting.AlarmsReminderIds));

            _tappedReminderDateTimeDefaultCommand = new Command(async () => await ChooseReminderDateTimeDefault());

            SubcribedEvents();
        }

        #region Métodos-Evento
        public override void SubcribedEvents()
        {
            // The payload is a tuple of alarm ids and their display text; AlarmsChanged decides
            // which alarm kind it belongs to.
            MessagingCenter.Subscribe<AlarmsViewModel, (string, string)>(this, "ChangedAlarms", AlarmsChanged);

        }

        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<AlarmsViewModel, (string, string)>(this, "ChangedAlarms");
        }

        /// <summary>
        /// When called, refreshes the token from the current user, so a token renewed on the token
        /// page is shown once this page reappears.
        /// </summary>
        public void OnAppearing()
        {
            Token = _dataService.CurrentUser.Token;
        }
        #endregion

        #region Métodos-Funções

        private async Task ChooseSizeFontChat()
        {

            IsFocusedSizeFontChat = true;

            var action = await DialogService.MessageActionSheetAsync(AppResources.Size, SizeEnum.GetOptions());

            IsFocusedSizeFontChat = false;

            // A null or empty answer, as from a dismissed sheet, or the same text as before leaves
            // Setting unchanged. Otherwise the id is looked up from the chosen text.
            if (!string.IsNullOrEmpty(action) && action != Setting.SizeFontChatText)
            {
                Setting.SizeFontChatText = action;
                Setting.SizeFontChat = SizeEnum.GetId(Setting.SizeFontChatText);

                SizeFontChatChanged?.Invoke(this, null);
            }
        }

        private async Task ChooseDefaultPage()
        {
            IsFocusedDefaultPage = true;

            string[] strings = PageEnum.GetOptions();
            var action = await DialogService.MessageActionSheetAsync(AppResources.SettingDefaultPage, strings);

            IsFocusedDefaultPage = false;

            // Same rule as the font size picker: the text is stored first, then the page id is
            // derived from it.
            if (!string.IsNullOrEmpty(action) && action != Setting.DefaultPageText)
            {
                Setting.DefaultPageText = action;
                Setting.DefaultPage = PageEnum.GetId(action);
            }
        }

        private async Task ChoosePageExtra()
        {
            IsFocusedPageExtra = true;

            string[] strings = PageEnum.GetOptionsExtra();
            var action = await DialogService.MessageActionSheetAsync(AppResources.SettingPageExtra, strings);

            IsFocusedPageExtra = false;

            // Uses the extra-page option list; the chosen text is mapped to an id through the same
            // PageEnum.GetId as the default page.
            if (!string.IsNullOrEmpty(action) && action != Setting.PageExtraText)
            {
                Setting.PageExtraText = action;
                Setting.PageExtra = PageEnum.GetId(action);
            }
        }

        private async Task ChooseSound()
        {
            IsFocusedSound = true;

            string[] strings = AlarmSoundEnum.GetOptions();
            var action = await DialogService.MessageActionSheetAsync(AppResources.SettingSoundTitle, strings);

            IsFocusedSound = false;

            // The check compares against the displayed Sound text, not Setting. The chosen text
            // gives both a channel id and an alert sound, and both are stored.
            if (!string.IsNullOrEmpty(action) && Sound != action)
            {
                var (channelId, alertSound) = AlarmSoundEnum.GetAlertSound(action);
                Setting.ChannelId = channelId;
                Setting.AlertSound = alertSound;
                Sound = action;

                AlarmSoundEnum.CheckedSound(channelId);
            }
        }

        private async Task ChooseReminderDateTimeDefault()
        {
            IsFocusedReminderDefaultDate = true;

            string[] strings = DateTimeDefaultEnum.GetOptions();
            var action = await DialogService.MessageActionSheetAsync(AppResources.TaskReminderDateDefault, strings);

            IsFocusedReminderDefaultDate = false;

            // The id is derived from the chosen text before the text itself is stored.
            if (!string.IsNullOrEmpty(action) && Setting.ReminderDateTimeDefaultText != action)
            {
                Setting.ReminderDateTimeDefaultId = DateTimeDefaultEnum.GetId(action);
                Setting.ReminderDateTimeDefaultText = action;
            }
        }

        private async Task TokenDetails()
        {
            // The finally block clears the focus flag even if navigation to the token page throws.
            try
            {
                IsFocusedToken = true;
                await Shell.Current.GoToAsync(nameof(AppShellRoutes.SettingTokenPage));
            }
            finally
            {
                IsFocusedToken = false;
            }
        }

        /// <summary>
        /// Returns the first failing rule's message, or an empty string when all pass. Checks run
        /// in this order: font size text, inbox days text, default page text. For example, "abc" or
        /// "99999999999" in the days field makes Convert.ToInt32 throw, and the numeric-field
        /// message is returned; an empty field is caught earlier as required.
        /// </summary>
        private string IsValid()
        {
            if (string.IsNullOrEmpty(Setting.SizeFontChatText))
            {
                return string.Format(AppResources.FieldRequired, AppResources.SettingFontSizeChat);
            }

            if (string.IsNullOrEmpty(Setting.InboxCountDaysText))
            {
                return string.Format(AppResources.FieldRequired, AppResources.SettingInboxCountDays);
            }
            else
            {
                try
                {
                    Convert.ToInt32(Setting.InboxCountDaysText);
                }
                catch (Exception)
                {
                    return string.Format(AppResources.FieldNumeric, AppResources.SettingInboxCountDays);
                }
            }

            if (string.IsNullOrEmpty(Setting.DefaultPageText))
            {
                return string.Format(AppResources.FieldRequired, AppResources.SettingDefaultPage);
            }

            return string.Empty;
        }

        private async Task SaveSettings()
        {
            // Ignores a second save started while one is still running, such as a double tap.
            if (IsBusy)
                return;

            try
            {
                string invalid = IsValid();
                if (invalid != string.Empty)
                {
                    DialogService.MessageSimple(Title, invalid);
                    return;
                }

                IsBusy = true;

                // The parse cannot fail here, because IsValid has already converted the same text.
                Setting.InboxCountDays = Convert.ToInt32(Setting.InboxCountDaysText);
                // The server is called only when the notification or mail flag changed. A
                // non-empty reply is shown as an error and ends the save before anything is stored
                // locally; the finally block still clears IsBusy.
                if (_settingBefore.SendNotifications != Setting.SendNotifications ||
                    _settingBefore.SendMail != Setting.SendMail)
                {
                    var messagem = await _dataRest.UpdateSettingsUser(Setting.SendNotifications, Setting.SendMail);
                    if (!string.IsNullOrEmpty(messagem))
                    {
                        DialogService.MessageSimple(Title, messagem);
                        return;
                    }
                }

                // Stores locally only if at least one listed field differs from the baseline. The
                // alarm id fields are strings, so != compares their contents.
                if (_settingBefore.InboxCountDays != Setting.InboxCountDays ||
                    _settingBefore.SizeFontChat != Setting.SizeFontChat ||
                    _settingBefore.DefaultPage != Setting.DefaultPage ||
                    _settingBefore.PageExtra != Setting.PageExtra ||
                    _settingBefore.SendNotifications != Setting.SendNotifications ||
                    _settingBefore.SendMail != Setting.SendMail ||
                    _settingBefore.UpdateLocalCalendar != Setting.UpdateLocalCalendar ||
                    _settingBefore.DesignCurve != Setting.DesignCurve ||
                    _settingBefore.ChannelId != Setting.ChannelId ||
                    _settingBefore.AlertSound != Setting.AlertSound ||
                    _settingBefore.AlarmsMeetingIds != Setting.AlarmsMeetingIds ||
                    _settingBefore.AlarmsAppointmentIds != Setting.AlarmsAppointmentIds ||
                    _settingBefore.AlarmsTaskIds != Setting.AlarmsTaskIds ||
                    _settingBefore.AlarmsReminderIds != Setting.AlarmsReminderIds ||
                    _settingBefore.SoundMessage != Setting.SoundMessage ||
                    _settingBefore.CompressImages != Setting.CompressImages ||
                    _settingBefore.ReminderDateTimeDefaultId != Setting.ReminderDateTimeDefaultId)
                {
                    _dataService.Update(Setting);
                    _dataService.Settings = Setting;
                }

                // Navigation back happens before the notice dialog and the SettingUpdate message
                // are issued.
                await Shell.Current.GoToAsync("..");

                // A change to the curved design or the extra page brings up a separate notice once
                // the page has closed.
                if (_settingBefore.DesignCurve != Setting.DesignCurve || _settingBefore.PageExtra != Setting.PageExtra)
                {
                    DialogService.MessageSimple(Title, AppResources.SettingCurvedDesignChange);
                }

                // Only these three fields trigger the SettingUpdate broadcast; other saved changes
                // do not.
                if (_settingBefore.InboxCountDays != Setting.InboxCountDays ||
                    _settingBefore.SizeFontChat != Setting.SizeFontChat ||
                    _settingBefore.DefaultPage != Setting.DefaultPage)
                {
                    MessagingCenter.Send(this, SEND_SettingUpdate);
                }

            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "78"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Remembers which alarm kind was requested, then passes the current ids to the alarms page
        /// through AppShellViewModel before navigating. SaveChanges is false and the group is null;
        /// the page's result comes back through the "ChangedAlarms" message.
        /// </summary>
        private async Task OpenAlarms(int type, string alertsId)
        {
            _typeAlarmCall = type;

            AlarmParam alertParam = new AlarmParam
            {
                Group = null,
                IdAlarms = alertsId, IsStarting = true,
                DateAlarm = DateTime.Now,
                NameColumnAlarmsId = "",
                SaveChanges = false
            };

            AppShellViewModel.SetParameterObject(alertParam);

            await Shell.Current.GoToAsync(nameof(AppShellRoutes.AlarmsPage));
        }

        /// <summary>
        /// Writes the returned ids and text to the alarm kind recorded by OpenAlarms. For example,
        /// after the task alarms are opened _typeAlarmCall is 3, so AlarmsTaskIds and
        /// AlarmsTaskText are set. Resetting it to 0 means a later message without a new OpenAlarms
        /// call matches no case and changes nothing.
        /// </summary>
        private void AlarmsChanged(AlarmsViewModel alarms, (string alarmsIds, string alarmsText) result)
        {
            switch (_typeAlarmCall)
            {
                case 1:
                    Setting.AlarmsMeetingIds = result.alarmsIds;
                    Setting.AlarmsMeetingText = result.alarmsText;
                    break;
                case 2:
                    Setting.AlarmsAppointmentIds = result.alarmsIds;
                    Setting.AlarmsAppointmentText = result.alarmsText;
                    break;
                case 3:
                    Setting.AlarmsTaskIds = result.alarmsIds;
                    Setting.AlarmsTaskText = result.alarmsText;
                    break;
                case 4:
                    Setting.AlarmsReminderIds = result.alarmsIds;
                    Setting.AlarmsReminderText = result.alarmsText;
                    break;
            }
            _typeAlarmCall = 0;
        }




        #endregion
    }
}
