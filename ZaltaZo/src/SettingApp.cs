/*
 * Holds the user's app preferences in one observable object that is stored as a row of the
 * SettingApp SQLite table and serialized with Newtonsoft.Json. Each saved preference pairs a
 * private field that carries its starting value with a property whose setter goes through
 * SetProperty. A second group of properties holds display text for some of those values. They are
 * marked Ignore and JsonIgnore, so they live only in memory and keep their field defaults after a
 * load until code assigns them.
 */
using Newtonsoft.Json;
using SQLite;
using ZaltaZo.Resx;
using Plugin.FirebasePushNotification;
using ZaltaZo;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    [Table(NameTable)]
    public class SettingApp : ObservableObject
    {
        [JsonIgnore]
        public const string NameTable = "SettingApp";

        /// <summary>
        /// Every new instance starts with key "1", so settings created without changing the key all
        /// address the same table row, and inserting a second such row would violate the primary
        /// key.
        /// </summary>
        [PrimaryKey]
        public string Key { get; set; } = "1";

        /// <summary>
        /// The starting size id comes from SizeEnum when the instance is built, while
        /// SizeFontChatText gets its text separately from GetSizeNormalText, so the two only match
        /// if both are changed together.
        /// </summary>
        private string _sizeFontChat = SizeEnum.GetSizeNormalId();

        public string SizeFontChat
        {
            get => _sizeFontChat;
            set => SetProperty(ref _sizeFontChat, value);
        }

        /// <summary>
        /// A plain day count; 90 is used until a saved or user-chosen value replaces it.
        /// </summary>
        private int _inboxCountDays = 90;

        public int InboxCountDays
        {
            get => _inboxCountDays;
            set => SetProperty(ref _inboxCountDays, value);
        }

        /// <summary>
        /// Kept as an integer id whose label lives separately in DefaultPageText; no code links the
        /// two defaults, so changing one leaves the other as it was.
        /// </summary>
        private int _defaultPage = 3;

        public int DefaultPage
        {
            get => _defaultPage;
            set => SetProperty(ref _defaultPage, value);
        }

        /// <summary>
        /// The starting id comes from PageEnum, while PageExtraText starts from a resource title
        /// set on its own, so the pair stays consistent only if both are updated.
        /// </summary>
        private int _pageExtra = PageEnum.GetNewsId();

        public int PageExtra
        {
            get => _pageExtra;
            set => SetProperty(ref _pageExtra, value);
        }

        private bool _updateLocalCalendar = false;

        public bool UpdateLocalCalendar
        {
            get => _updateLocalCalendar;
            set => SetProperty(ref _updateLocalCalendar, value);
        }

        private bool _sendNotifications = true;

        public bool SendNotifications
        {
            get => _sendNotifications;
            set => SetProperty(ref _sendNotifications, value);
        }

        private bool _sendMail = false;

        public bool SendMail
        {
            get => _sendMail;
            set => SetProperty(ref _sendMail, value);
        }

        /// <summary>
        /// Evaluated once per instance from Xamarin.Essentials DeviceInfo: true when the idiom is
        /// Phone, false for tablets, desktops and any other idiom.
        /// </summary>
        private bool _designCurve = DeviceInfo.Idiom == DeviceIdiom.Phone;

        public bool DesignCurve
        {
            get => _designCurve;
            set => SetProperty(ref _designCurve, value);
        }

        private string _channelId = "1000";

        public string ChannelId
        {
            get => _channelId;
            set => SetProperty(ref _channelId, value);
        }

        /// <summary>
        /// Device.RuntimePlatform is compared with the literal "Android". There the sound name has
        /// no extension, and every other platform gets "instrumental.mp3".
        /// </summary>
        private string _alertSound = Device.RuntimePlatform == "Android" ? "instrumental" : "instrumental.mp3";

        public string AlertSound
        {
            get => _alertSound;
            set => SetProperty(ref _alertSound, value);
        }

        /// <summary>
        /// Stored as a string that is empty by default; its readable form is kept in
        /// AlarmsMeetingText, which is not saved and also starts empty.
        /// </summary>
        private string _alarmsMeetingIds = string.Empty;

        public string AlarmsMeetingIds
        {
            get => _alarmsMeetingIds;
            set => SetProperty(ref _alarmsMeetingIds, value);
        }

        private string _alarmsAppointmentIds = string.Empty;

        public string AlarmsAppointmentIds
        {
            get => _alarmsAppointmentIds;
            set => SetProperty(ref _alarmsAppointmentIds, value);
        }

        private string _alarmsReminderIds = string.Empty;

        public string AlarmsReminderIds
        {
            get => _alarmsReminderIds;
            set => SetProperty(ref _alarmsReminderIds, value);
        }

        private string _alarmsTaskIds = string.Empty;

        public string AlarmsTaskIds
        {
            get => _alarmsTaskIds;
            set => SetProperty(ref _alarmsTaskIds, value);
        }

        private bool _soundMessage = true;

        public bool SoundMessage
        {
            get => _soundMessage;
            set => SetProperty(ref _soundMessage, value);
        }

        /// <summary>
        /// The starting reminder id comes from DateTimeDefaultEnum, but ReminderDateTimeDefaultText
        /// starts empty rather than from the enum, so no label shows until one is assigned.
        /// </summary>
        private string _reminderDateTimeDefaultId = DateTimeDefaultEnum.GetOneHourPlusId();

        public string ReminderDateTimeDefaultId
        {
            get => _reminderDateTimeDefaultId;
            set => SetProperty(ref _reminderDateTimeDefaultId, value);
        }

        private bool _compressImages = true;

        public bool CompressImages
        {
            get => _compressImages;
            set => SetProperty(ref _compressImages, value);
        }
        #region>>>>> Campos que no son para Guardar en DB ni serializar

        /// <summary>
        /// Not written to the table (Ignore) or to JSON (JsonIgnore), so after reading a row or
        /// deserializing it holds only its field default until code sets it.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string InboxCountDaysText
        {
            get => _inboxCountDaysText;
            set => SetPropertyInterface(ref _inboxCountDaysText, value);
        }
        /// <summary>
        /// Starts empty, unlike the font size and page texts below, which start from default
        /// labels.
        /// </summary>
        private string _inboxCountDaysText = string.Empty;

        [Ignore]
        [JsonIgnore]
        public string SizeFontChatText
        {
            get => _sizeFontChatText;
            set => SetPropertyInterface(ref _sizeFontChatText, value);
        }
        private string _sizeFontChatText = SizeEnum.GetSizeNormalText();

        [Ignore]
        [JsonIgnore]
        public string DefaultPageText
        {
            get => _defaultPageText;
            set => SetPropertyInterface(ref _defaultPageText, value);
        }
        /// <summary>
        /// The label is read from AppResources once, when the instance is built.
        /// </summary>
        private string _defaultPageText = AppResources.TitleSchedule;


        [Ignore]
        [JsonIgnore]
        public string PageExtraText
        {
            get => _pageExtraText;
            set => SetPropertyInterface(ref _pageExtraText, value);
        }
        private string _pageExtraText = AppResources.TitleInbox;

        [Ignore]
        [JsonIgnore]
        public string AlarmsMeetingText
        {
            get => _alarmsMeetingText;
            set => SetPropertyInterface(ref _alarmsMeetingText, value);
        }
        private string _alarmsMeetingText = string.Empty;

        [Ignore]
        [JsonIgnore]
        public string AlarmsAppointmentText
        {
            get => _alarmsAppointmentText;
            set => SetPropertyInterface(ref _alarmsAppointmentText, value);
        }
        private string _alarmsAppointmentText = string.Empty;

        [Ignore]
        [JsonIgnore]
        public string AlarmsReminderText
        {
            get => _alarmsReminderText;
            set => SetPropertyInterface(ref _alarmsReminderText, value);
        }
        private string _alarmsReminderText = string.Empty;

        [Ignore]
        [JsonIgnore]
        public string AlarmsTaskText
        {
            get => _alarmsTaskText;
            set => SetPropertyInterface(ref _alarmsTaskText, value);
        }
        private string _alarmsTaskText = string.Empty;

        [Ignore]
        [JsonIgnore]
        public string ReminderDateTimeDefaultText
        {
            get => _reminderDateTimeDefaultText;
            set => SetProperty(ref _reminderDateTimeDefaultText, value);
        }

        private string _reminderDateTimeDefaultText = string.Empty;


        #endregion<<<<< Campos que no son para Guardar en DB
    }
}
