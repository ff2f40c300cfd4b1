/*
 * Holds one chat message as a row in the Messages table and as a JSON object, plus display state
 * for the message list. SetKey gives a new message its keys from the group key and the next id
 * handed out by the sync service. Read state and alert flags stay local through JsonIgnore, and
 * members marked SQLite.Ignore, such as visibility flags, commands, the Parent view model and
 * ImageHeight, exist only while the message is shown.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    [SQLite.Table("Messages")]
    public class Message : ObservableObject, IRead, IMessage
    {
        [JsonIgnore]
        public const string NameTable = "Messages";

        /// <summary>
        /// Builds the operation key from the current user's installation code, the literal "_n" and
        /// NumberText.NextId's text for the number.
        /// </summary>
        static string FormatKey(long keyNum, IDataService dataService)
        {
            return dataService.CurrentUser.CodeInstall + "_n" + NumberText.NextId(keyNum);
        }

        [SQLite.PrimaryKey]
        public string Key { get; set; }
        [SQLite.Indexed]
        public string KeyGroup { get; set; }

        public string IdTypeGroup { get; set; }

        private string _keyMembers = string.Empty;
        /// <summary>
        /// The backing field is assigned directly, with no change notice; a null or empty value
        /// makes the getter fall back to KeyGroup, so a message without its own members key uses
        /// its group's.
        /// </summary>
        public string KeyMembers
        {
            get
            {
                if (string.IsNullOrEmpty(_keyMembers))
                    return KeyGroup;
                return _keyMembers;
            }
            set
            {
                _keyMembers = value;
            }
        }

        public string KeyOp { get; set; }
        /// <summary>
        /// Sets KeyGroup first because GetNextId is asked for the next number within that group and
        /// table.
        /// </summary>
        public void SetKey(string keyGroup, IDataService dataService)
        {
            KeyGroup = keyGroup;
            long KeyNum = dataService.DataServiceSync.GetNextId(KeyGroup, NameTable);
            KeyOp = FormatKey(KeyNum, dataService);
            // The full key is the group key, an underscore and KeyOp; with group "G" and
            // installation code "C" it reads "G_C_n" followed by the id text.
            Key = KeyGroup + "_" + KeyOp;
        }

        #region "Message"

        private string _body = string.Empty;
        public string Body
        {
            get
            {
                return _body;
            }
            set
            {
                SetProperty(ref _body, value, "Body");
            }
        }

        public MessageEnum TypeMessage { get; set; } = MessageEnum.Text;
        public string ImageSource { get; set; }
        public string VideoSource { get; set; }

        public string KeyUserAuthor { get; set; }

        private string _authorText = string.Empty;
        public string AuthorText
        {
            set
            {
                SetProperty(ref _authorText, value, "AuthorText");
            }
            get
            {
                return _authorText;
            }
        }
        public System.DateTime WhenDateTime { get; set; }

        public string Link { get; set; }

        public string KeyReplyMessage { get; set; }

        public string KeyEntryServer { get; set; }
        #endregion

        #region "Interface"
        /// <summary>
        /// Not serialized to JSON but still stored in the local table, like IsRead and IsAlert.
        /// </summary>
        [JsonIgnore]
        public int State
        {
            get
            {
                return _state;
            }
            set
            {
                SetProperty(ref _state, value, "State");
            }
        }
        int _state;

        [JsonIgnore]
        public bool IsRead
        {
            get
            {
                return _isRead;
            }
            set
            {
                SetProperty(ref _isRead, value, "IsRead");
            }
        }
        bool _isRead;

        [JsonIgnore]
        public bool IsAlert { get; set; }

        #endregion
        #region "MessageBind"

        /// <summary>
        /// From here the members carry SQLite.Ignore as well as JsonIgnore, so they are neither
        /// stored nor serialized and must be set again for each display.
        /// </summary>
        private bool _replyVisible;
        [JsonIgnore]
        [SQLite.Ignore]
        public bool ReplyVisible
        {
            get
            {
                return _replyVisible;
            }
            set
            {
                SetPropertyInterface(ref _replyVisible, value, "ReplyVisible");
            }
        }
        private bool _isForward;
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsForward
        {
            get
            {
                return _isForward;
            }
            set
            {
                SetPropertyInterface(ref _isForward, value, "IsForward");
            }
        }

        private bool _isForwardChecked;
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsForwardChecked
        {
            get
            {
                return _isForwardChecked;
            }
            set
            {
                SetPropertyInterface(ref _isForwardChecked, value, "IsForwardChecked");
            }
        }

        [JsonIgnore]
        [SQLite.Ignore]
        public TypeMessageEnum IdTypeMessage { get; set; }

        [JsonIgnore]
        [SQLite.Ignore]
        public string When { get; set; }
        [JsonIgnore]
        [SQLite.Ignore]
        public int AuthorColor { get; set; }
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsVisibleAuthor { get; set; }
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsFirstMessage { get; set; }
        /// <summary>
        /// Back reference to the view model showing this message; it is never stored.
        /// </summary>
        [JsonIgnore]
        [SQLite.Ignore]
        public GroupMessagesViewModel Parent { get; set; }
        [JsonIgnore]
        [SQLite.Ignore]
        public string IdTypeGroupWithSubType { get; set; }

        private string _imageSourceLocal = string.Empty;
        [JsonIgnore]
        [SQLite.Ignore]
        public string ImageSourceLocal
        {
            get
            {
                return _imageSourceLocal;
            }
            set
            {
                SetPropertyInterface(ref _imageSourceLocal, value, "ImageSourceLocal");
            }
        }

        private bool _isImageVisible;
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsImageVisible
        {
            get
            {
                return _isImageVisible;
            }
            set
            {
                SetPropertyInterface(ref _isImageVisible, value, "IsImageVisible");
            }
        }

        private bool _isMapVisible;
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsMapVisible
        {
            get
            {
                return _isMapVisible;
            }
            set
            {
                SetPropertyInterface(ref _isMapVisible, value, "IsMapVisible");
            }
        }

        private bool _isImageOrMapVisible;
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsImageOrMapVisible
        {
            get
            {
                return _isImageOrMapVisible;
            }
            set
            {
                SetPropertyInterface(ref _isImageOrMapVisible, value, "IsImageOrMapVisible");
            }
        }

        [JsonIgnore]
        [SQLite.Ignore]
        public ICommand MessageTappedCommand { get; set; }

        [JsonIgnore]
        [SQLite.Ignore]
        public ICommand ContentTappedCommand { get; set; }

        [JsonIgnore]
        [SQLite.Ignore]
        public ICommand ReplyCommand { get; set; }

        /// <summary>
        /// Recomputed on each read from the current window width and raises no change notice. Above
        /// 700 it is a third of the width, above 500 half, otherwise three quarters: widths 900,
        /// 600 and 400 all give 300, while 700 gives 350 and 701 gives about 233.7.
        /// </summary>
        [JsonIgnore]
        [SQLite.Ignore]
        public double ImageHeight
        {
            get
            {
                double WidthWindow = AppShellViewModel.WidthWindow;
                if (WidthWindow > 700)
                {
                    return AppShellViewModel.WidthWindow / 3;
                }
                else
                {
                    if (WidthWindow > 500)
                    {
                        return AppShellViewModel.WidthWindow / 2;
                    }
                    else
                    {
                        return AppShellViewModel.WidthWindow * 3 / 4;
                    }
                }
            }
        }
        #endregion
    }
}
