/*
 * Backs the page that creates, edits or deletes one topic. The constructor reads the key stored by
 * AppShellViewModel: a key that resolves to a stored topic opens it for editing, and anything else
 * starts a new TopicObj. A fixed palette of 21 ColorObj entries works as a single-choice picker;
 * SelectedItemAction keeps at most one entry checked, and SaveAsync copies the checked one into
 * the topic. SaveAsync and DeleteAsync write through _dataService, navigate back, and then
 * broadcast the topic key and operation on TOPIC_SEND_OPERATION so that open topic lists can apply
 * the change.
 */
using System;
using Xamarin.Forms;
using ZaltaZo.Resx;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ZaltaZo
{
    public class TopicViewModel : BaseViewModelList
    {

        //
        // Notify topic events to TopicsViewModel.
        //
        public const string TOPIC_SEND_OPERATION = "TOPIC_SEND_OPERATION";
        
        #region PUBLIC_PROPERTIES

        /// <summary>
        /// Topic being edited; after the constructor it is never null, either loaded from the data
        /// service or a fresh TopicObj.
        /// </summary>
        public TopicObj Topic { get; set; }
        public bool IsReadOnly { get; set; }
        public string ButtonAction { get; set; }
        public ObservableCollection<ColorObj> Colors { get; set; } = new ObservableCollection<ColorObj>();

        public ICommand SaveCommand => _saveCommand;
        public ICommand DeleteCommand => _deleteCommand;

        #endregion

        #region PRIVATE_PROPERTITES
        
        private readonly Command _saveCommand;
        private readonly Command _deleteCommand;
        
        /// <summary>
        /// Read once when the view model is created; DeleteAsync uses it to decide whether to pop
        /// one page or two after deleting.
        /// </summary>
        private int _countClosePages = AppShellViewModel.GetCountClose();
        
        ///
        /// Constructor for creating or update
        ///
        public TopicViewModel()
        {
            Topic = null;
            LoadColors();
            
            // The caller stores this key before navigating here. An empty key, or one with no
            // stored topic, falls through to the new-topic branch below.
            string key = AppShellViewModel.GetKeyObject();
            if (!string.IsNullOrEmpty(key))
            {
                Topic = _dataService.DataServiceTopics.GetTopic(key);
            }

            if (Topic == null)
            {
                // Topic not found. Create a new topic
                Topic = new TopicObj();
                Title = AppResources.ButtonNew + " " + AppResources.Topic;
                ButtonAction = AppResources.ButtonCreate + " " + AppResources.Topic;

                // New topics start with the first palette entry (ColorTopic 1) preselected; this
                // relies on LoadColors having filled Colors first.
                Colors[0].IsChecked = true;
            }
            else
            {
                Title = Topic.Name;
                ButtonAction = AppResources.ButtonSave;
               
                // Color pins
                var color = Colors.Where(c => c.ColorTopic == Topic.ColorTopic).FirstOrDefault();
                // A stored ColorTopic outside 1–21 matches no entry and leaves nothing checked, so
                // IsValid blocks saving until a color is picked.
                if (color != null)
                {
                    color.IsChecked = true;
                }
            }
            
            // Both handlers return at once while IsBusy is set.
            _saveCommand = new Command(async () => await SaveAsync());
            
            _deleteCommand = new Command(async () => await DeleteAsync());
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Rebuilds the palette so that index i holds ColorTopic i + 1, giving values 1 through 21,
        /// all unchecked. The constructor calls it before any lookup by color.
        /// </summary>
        private void LoadColors()
        {
            Colors.Clear();
            for (int i = 0; i < 21; i++)
            {
                var color = new ColorObj
                {
                    IsChecked = false,
                    ColorTopic = i + 1
                };
                Colors.Add(color);
            }
        }

        /// <summary>
        /// Asks for confirmation and does nothing on "no". On "yes" it deletes by key, pops back,
        /// and then announces the deletion. Any exception shows error message 101 instead.
        /// </summary>
        private async Task DeleteAsync()
        {
            if (IsBusy)
            {
                return;
            }
            try
            {
                if (!await DialogService.MessageQuestionYesNo(Title,
                    AppResources.TopicDeleteQuestion))
                {
                    return;
                }
                
                IsBusy = true;

                _dataService.DataServiceTopics.DeleteTopic(Topic.Key);
                await Shell.Current.GoToAsync("..");
                // For example, with _countClosePages at 2 the page pops twice, returning past the
                // page it was opened from.
                if (_countClosePages > 1)
                {
                    await Shell.Current.GoToAsync("..");
                }
                
                // Notify Pages Open Topics
                MessagingCenter.Send(this, TOPIC_SEND_OPERATION, (Topic.Key , TopicOperationEnum.Delete));
                
            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "101"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A validation failure shows its message and writes nothing. Otherwise the checked color
        /// is copied into the topic and the topic is marked non-system. It is then inserted or
        /// updated, and the page pops back before the matching Insert or Update message is sent.
        /// </summary>
        private async Task SaveAsync()
        {
            if (IsBusy)
            {
                return;
            }
            try
            {
                var valid = IsValid();
                if (!string.IsNullOrEmpty(valid))
                {
                    DialogService.MessageSimple(Title, valid);
                    return;
                }
                
                IsBusy = true;
                
                var color = Colors.Where(c => c.IsChecked).FirstOrDefault();
                if (color != null)
                {
                    Topic.ColorTopic = color.ColorTopic;
                }

                Topic.IsSystem = false;
                bool isInsert = false;
                // An empty Key marks a topic never stored. SetKey must run before Insert so that
                // both the stored row and the broadcast carry the new key.
                if (string.IsNullOrEmpty(Topic.Key))
                {
                    isInsert = true;
                    Topic.SetKey(_dataService);
                    _dataService.Insert(Topic);
                }
                else
                {
                    isInsert = false;
                    _dataService.Update(Topic);
                    
                }
                await Shell.Current.GoToAsync("..");

                // Notify Pages Open Topics
                MessagingCenter.Send(this, TOPIC_SEND_OPERATION,
                    isInsert ? (Topic.Key, TopicOperationEnum.Insert) : (Topic.Key, TopicOperationEnum.Update));

            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "101"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns an empty string when the topic may be saved, otherwise the message for the first
        /// failed check, in this order: name blank after trimming, no color checked, name already
        /// used.
        /// </summary>
        public string IsValid()
        {
            // Topic
            if (string.IsNullOrEmpty(string.IsNullOrEmpty(Topic.Name) ? string.Empty : Topic.Name.Trim())
            )
            {
                return string.Format(AppResources.FieldRequired, AppResources.TopicName);
            }

            // Color topic
            if (Colors.Where(c => c.IsChecked).FirstOrDefault() == null)
            {
                return AppResources.TopicSelectColor;
            }
            
            // The duplicate check compares the untrimmed Name with ordinal, case-sensitive
            // equality against every stored topic with a different Key. For a new topic with an
            // empty Key, every stored topic with a non-empty key is compared.
            var topic = _dataService.DataServiceTopics.GetListTopics()
                .Where(t => t.Key != Topic.Key && t.Name == Topic.Name).FirstOrDefault();
            if (topic != null)
            {
                return string.Format(AppResources.FieldRepeating, Topic.Name, AppResources.Topic);
            }
            
            return string.Empty;
        }
        
        /// <summary>
        /// Toggles the tapped color. When it becomes checked, all other colors are unchecked, so at
        /// most one stays selected. Tapping the checked color again leaves none, which IsValid then
        /// rejects.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            if (SelectedItem != null)
            {
                // Only anyone color selected
                var colorItem = SelectedItem as ColorObj;
                
                colorItem.IsChecked = !colorItem.IsChecked;
                if (colorItem.IsChecked)
                {
                    // If checked, clear other color.
                    foreach (var c in Colors)
                    {
                        if (c.ColorTopic != colorItem.ColorTopic)
                        {
                            c.IsChecked = false;
                        }
                    }
                }
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Inserts 18 system topics named "1" through "18", each with ColorTopic equal to its
        /// number; the loop stops before 19.
        /// </summary>
        public static void CreateTopicsExamples(IDataService ds)
        {
            for (int i = 1; i < 19; i++)
            {
                TopicObj topic = new TopicObj()
                {
                    Name = i.ToString(),
                    ColorTopic = i,
                    IsSystem = true
                };
                topic.SetKey(ds);
                ds.Insert(topic);
            }
        }
        #endregion
    }
}
