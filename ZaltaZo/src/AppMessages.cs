/*
 * Holds the shared codes and glyph constants the app passes around: enums for topic, task, profile
 * and message operations, message kinds and bubble layouts, and view modes. It also holds
 * invitation state codes with their icon glyphs and theme colours, and a table of icon glyph
 * strings. Every enum member has an explicit value, so a stored integer maps to a member by
 * number, not by declaration order.
 */
namespace ZaltaZo
{
    /// <summary>
    /// No member is 0, so a default-initialised field of this type holds an unnamed value. Update
    /// and Delete are 2 and 3 here but 3 and 2 in ProfileTypeOperation, so casting an integer from
    /// one enum to the other changes its meaning.
    /// </summary>
    public enum TopicOperationEnum
    {
        Insert = 1 ,
        Update = 2 ,
        Delete = 3
    }
    /// <summary>
    /// A default-initialised field of this type holds 0, which is Undefined.
    /// </summary>
    public enum TaskSubTypeEnum
    {
        Undefined = 0,
        None = 1
    }
    /// <summary>
    /// Numbering starts at 2, so neither 0 nor 1 is a named member, and a switch over this type
    /// matches no case for those values.
    /// </summary>
    public enum TaskTypeWFEnum
    {
        Appointment = 2 ,
        SimpleTask = 3 ,
        Reminder = 4
    }

    public enum ProfileTypeOperation
    {
        Add = 1 ,
        Delete = 2 ,
        Update = 3
    }
    /// <summary>
    /// Value 6 is skipped, so Update is 7, and Enum.IsDefined(typeof(MessageTypeOperation), 6)
    /// returns false.
    /// </summary>
    public enum MessageTypeOperation
    {
        Add     = 1 ,
        Init    = 2 ,
        AddNow  = 3 ,
        ClearChat = 4,
        Delete  = 5 ,
        Update  = 7
    }
    /// <summary>
    /// MessageEnum gives the content kind of a message, 1 through 9 with no gaps, while
    /// TypeMessageEnum gives the bubble layout. Both have members named Label and Date, with
    /// different numbers: 5 and 7 here, 19 and 20 there.
    /// </summary>
    public enum MessageEnum
    {
        Text = 1,
        Image = 2,
        VideoLink = 3,
        Audio = 4,
        Label = 5,
        AudioLink = 6,
        Date = 7,
        Document = 8,
        Location = 9
    }
    public enum TypeMessageEnum
    {
        /// <summary>
        /// Left and right variants come in adjacent pairs, but parity cannot tell them apart:
        /// TextLeft is 1 (odd), while ReplyLeft is 22 and MapLeft is 24 (even). Values 7 through 18
        /// are unassigned.
        /// </summary>
        TextLeft = 1,
        TextRight = 2,
        ImageLeft = 3,
        ImageRight = 4,
        AudioLeft = 5,
        AudioRight = 6,
        Label = 19,
        Date = 20,
        LeftAlert = 21,
        ReplyLeft = 22,
        ReplyRight = 23,
        MapLeft = 24,
        MapRight = 25,
        LabelEmpty = 26
    }
    public enum MeetingsTasksTypeViewEnum
    {
        /// <summary>
        /// Schedule and historical modes are interleaved, so a range test such as value &gt;= 4
        /// does not select only historical views, because 5 and 6 are schedules.
        /// </summary>
        ScheduleGeneral = 1,
        HistoricalTasks = 2,
        Calendar = 3,
        HistoricalEvents = 4,
        ScheduleTopic = 5,
        ScheduleEventsGroup = 6,
        HistoricalEventsGroup = 7,
    }
    public enum ProfileTypeView
    {
        NewContact = 1 ,
        Contact = 2 ,
        Profile = 3 ,
        ProfilePublic = 4
    }

    public static class StateMemberTextAndColor
    {
        /// <summary>
        /// Invitation states are string codes and are compared as text: "2" means accepted, so an
        /// integer 2 must be converted before it can match.
        /// </summary>
        public const string REJECT_INVITATION = "3";
        public const string ACCEPT_INVITATION = "2";
        public const string DOUBT_INVITATION  = "1";
        public const string WAITING_ACCEPTED  = "4";
        /// <summary>
        /// Each icon is a single character written as a Unicode escape in the Private Use Area, so
        /// it shows as intended only in a font that maps that code point.
        /// </summary>
        public const string REJECT_INVITATION_ICON = "\uF156";
        public const string ACCEPT_INVITATION_ICON = "\uF12C";
        public const string DOUBT_INVITATION_ICON  = "\uF2D6";
        public const string WAIT_INVITATION_ICON   = "肋";//cwWaitTimeline
        /// <summary>
        /// Fill colours of the state circles: the theme's ColorNotAccept, ColorAccept, ColorDoubt
        /// and Gray40.
        /// </summary>
        public static Xamarin.Forms.Color REJECT_INVITATION_COLOR => ResourceHelper.FindResource<Xamarin.Forms.Color>("ColorNotAccept");
        /// <summary>
        /// These expression-bodied getters call ResourceHelper.FindResource on every read, so this
        /// class caches nothing. Each key string must name an entry in the app's resources.
        /// </summary>
        public static Xamarin.Forms.Color ACCEPT_INVITATION_COLOR => ResourceHelper.FindResource<Xamarin.Forms.Color>("ColorAccept");
        public static Xamarin.Forms.Color DOUBT_INVITATION_COLOR  => ResourceHelper.FindResource<Xamarin.Forms.Color>("ColorDoubt");
        public static Xamarin.Forms.Color WAIT_INVITATION_COLOR   => ResourceHelper.FindResource<Xamarin.Forms.Color>("Gray40");

    }
    /// <summary>
    /// Each constant is one glyph from a consecutive run of code points, from U+E900 for
    /// ViewGridPuls up to U+E938 for ChevronRight. The trailing comment on each line names that
    /// glyph's entry in its font, and continuing the run would put the next glyph at U+E939.
    /// </summary>
    public static class PelicanFonts
    {
        public const string ViewGridPuls                = "\uE900";// cwViewGridPuls
        public const string RecordCircle                = "\uE901";// cwRecordCircle
        public const string Stop                        = "\uE902";// cwStop
        public const string Pause                       = "\uE903";// cwPause
        public const string Emoticon                    = "\uE904";// cwEmoticon
        public const string PaperClip                   = "\uE905";// cwPaperClip
        public const string Microphone                  = "\uE906";// cwMicrophone
        public const string Play                        = "\uE907";// cwPlay
        public const string Send                        = "\uE908";// cwSend
        public const string Start                       = "\uE909";// cwStart
        public const string DotsHorizon                 = "\uE90A";// cwDotsHorizon
        public const string Phone                       = "\uE90B";// cwPhone
        public const string Filter                      = "\uE90C";// cwFilter   
        public const string FormatListBulletedType      = "\uE90D";// cwFormatListBulletedType
        public const string RepeatVariant               = "\uE90E";// cwRepeatVariant
        public const string Pencil                      = "\uE90F";// cwPencil
        public const string MapMarker                   = "\uE910";// cwMapMarker
        public const string CameraImage                 = "\uE911";// cwCameraImage
        public const string VolumeMedium                = "\uE912";// cwVolumeMedium
        public const string Video                       = "\uE913";// cwVideo
        public const string File                        = "\uE914";// cwFile
        public const string FolderImage                 = "\uE915";// cwFolderImage
        public const string Image                       = "\uE916";// cwImage
        public const string ImagePlus                   = "\uE917";// cwImagePlus
        public const string ContentCopy                 = "\uE918";// cwContentCopy
        public const string CheckboxBlankCircleOutline  = "\uE919";// cwCheckboxBlankCircleOutline
        public const string CheckboxBlankCircle         = "\uE91A";// cwCheckboxBlankCircle
        public const string CloseCircle                 = "\uE91B";// cwCloseCircle
        public const string RefreshCircle               = "\uE91C";// cwRefreshCircle
        public const string PencilCircle                = "\uE91D";// cwPencilCircle
        public const string DotsHorizontalCircle        = "\uE91E";// cwDotsHorizontalCircle
        public const string PlusCircle                  = "\uE91F";// cwPlusCircle
        public const string HelpCircle                  = "\uE920";// cwHelpCircle
        public const string AlertCircle                 = "\uE921";// cwAlertCircle
        public const string CircleSlice5                = "\uE922";// cwCircleSlice5
        public const string CheckCircle                 = "\uE923";// cwCheckCircle
        public const string TimelineText                = "\uE924";// cwTimelineText
        public const string AccountCircle               = "\uE925";// cwAccountCircle
        public const string Account                     = "\uE926";// cwAccount
        public const string AccountPlus                 = "\uE927";// cwAccountPlus
        public const string AccountGroup                = "\uE928";// cwAccountGroup
        public const string Alarm                       = "\uE929";// cwAlarm
        public const string ClockOutline                = "\uE92A";// cwClockOutline
        public const string CalendarStar                = "\uE92B";// cwCalendarStar
        public const string CalendarMonth               = "\uE92C";// cwCalendarMonth
        public const string Camera                      = "\uE92D";// cwCamera
        public const string Delete                      = "\uE92E";// cwDelete
        public const string Magnify                     = "\uE92F";// cwMagnify
        public const string Refresh                     = "\uE930";// cwRefresh
        public const string CheckAll                    = "\uE931";// cwCheckAll
        public const string Check                       = "\uE932";// cwCheck
        public const string Close                       = "\uE933";// cwClose
        public const string Plus                        = "\uE934";// cwPlus
        public const string ChevronDown                 = "\uE935";// cwChevronDown
        public const string ChevronUp                   = "\uE936";// cwChevronUp
        public const string ChevronLeft                 = "\uE937";// cwChevronLeft
        public const string ChevronRight                = "\uE938";// cwChevronRight

    }

}
