/*
 * Builds the menu a user picks from to create a new item (group, contact dialogue, meeting, task
 * variants, publication folder or subscription) and sizes that list to the window. Picking an
 * entry sets shared navigation state on AppShellViewModel and then opens the matching edition page
 * through Shell navigation. The contact-dialogue path goes first to a contact selection page, and
 * the result comes back as a MessagingCenter message handled here, which opens an existing
 * dialogue or a new one. Static helpers map a type id, and sometimes a task subtype, to a table
 * name, labels, alarm text, default image and hard-coded Spanish, French or English notices.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// View model for the "new ..." chooser; it inherits list selection and the
    /// subscribe/unsubscribe hooks from BaseViewModelList and overrides SelectedItemAction to
    /// dispatch on the chosen TypeGroup.
    /// </summary>
    public class TypeGroupViewModel : BaseViewModelList
    {
        /// <summary>
        /// Type ids are strings compared with == and switch, so callers must pass these exact
        /// values; TYPE_TASK and TYPEGROUP_TASK are the same "3", so either one matches.
        /// </summary>
        public const string TYPE_GROUP           = "1";
        public const string TYPE_MEETING         = "2";      // Meeting
        public const string TYPE_TASK            = "3";
        public const string TYPEGROUP_TASK       = TYPE_TASK;
        public const string TYPE_FOLDER          = "4";

        /// <summary>
        /// Id for a one-to-one dialogue with a contact; it is also the tag that
        /// UpdateContactSelected checks in the incoming message.
        /// </summary>
        public const string TYPE_GROUP_DIALOG2   = "5";

        /// <summary>
        /// These two are word values rather than numeric ids; NewFolder passes TYPE_FOLDER_PUB as
        /// the group type instead of TYPE_FOLDER.
        /// </summary>
        public const string TYPE_FOLDER_PROFILE = "Profile";
        public const string TYPE_FOLDER_PUB = "Pub";

        /// <summary>
        /// Bound by the page to leave the chooser; it returns the command built in the constructor,
        /// which pops one navigation level.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
        }

        private Command _closeCommand;

        /// <summary>
        /// Pixel height for the options list, computed once in the constructor from the row count
        /// and the window height.
        /// </summary>
        public double HeightList { get; set; }

        /// <summary>
        /// Insertion order is display order; several entries share an Id and differ only by SubId,
        /// which SelectedItemAction passes on.
        /// </summary>
        public ObservableCollection<TypeGroup> OptionsList { get; set; } = new ObservableCollection<TypeGroup>();

        /// <summary>
        /// Only the value TYPE_MEETING selects the short, meeting-only menu; any other value,
        /// including null, gives the full menu of eight entries.
        /// </summary>
        public TypeGroupViewModel(string type)
        {
            Title = AppResources.ButtonNew + " ...";

            _closeCommand = new Command(async () => await Close());

            // SubId TYPE_GROUP marks a plain group; the Subscription entry below shares Id
            // TYPE_GROUP but uses SubId TYPE_MEETING, and NewGroup routes on that difference.
            TypeGroup typeGrp1 = new TypeGroup()
            {
                Id = TYPE_GROUP,
                Description = AppResources.Group,
                FontFamilyGroup = "PelicanFonts",
                ColorType = ResourceHelper.FindResource<Color>("ColorGroup"),
                Icon = PelicanFonts.AccountGroup,
                FontSizeGroup = 18,
                SubId = TYPE_GROUP,
            };

            // No SubId is set here, because SelectedItemAction calls NewGroupDialog2 without
            // reading it.
            TypeGroup typeGrpDiag2 = new TypeGroup()
            {
                Id = TYPE_GROUP_DIALOG2,
                Description = AppResources.ContactAPerson,
                FontFamilyGroup = "MaterialCommunityIcons",
                ColorType = ResourceHelper.FindResource<Color>("ColorGroupDialog2"),
                Icon = "\uF00E",
                FontSizeGroup = 24,
            };

            TypeGroup typeMeeting = new TypeGroup()
            {
                Id = TYPE_MEETING,
                Description = AppResources.Meeting,
                FontFamilyGroup = "PelicanFonts",
                ColorType = ResourceHelper.FindResource<Color>("ColorMeeting"),
                Icon = PelicanFonts.CalendarStar,
                FontSizeGroup = 24
            };

            // The three task entries share Id TYPE_TASK; SubId holds the bare TaskTypeWFEnum name
            // (for example "SimpleTask"), which NewTask passes as the third SetGroup argument.
            TypeGroup typeTask1 = new TypeGroup()
            {
                Id = TYPE_TASK,
                SubId = TaskTypeWFEnum.SimpleTask.ToString(),
                Description = AppResources.Task,
                FontFamilyGroup = "MaterialCommunityIcons",
                ColorType = ResourceHelper.FindResource<Color>("ColorTask"),
                Icon = "\uF8A7",
                FontSizeGroup = 24,
            };
            TypeGroup typeTask2 = new TypeGroup()
            {
                Id = TYPE_TASK,
                SubId = TaskTypeWFEnum.Reminder.ToString(),
                Description = AppResources.TaskReminderTitle,
                FontFamilyGroup = "MaterialCommunityIcons",
                ColorType = ResourceHelper.FindResource<Color>("ColorTaskReminder"),
                Icon = "\uF09F",
                FontSizeGroup = 24,
            };
            TypeGroup typeTask3 = new TypeGroup()
            {
                Id = TYPE_TASK,
                SubId = TaskTypeWFEnum.Appointment.ToString(),
                Description = AppResources.TaskAppointmentTitle,
                FontFamilyGroup = "MaterialCommunityIcons",
                ColorType = ResourceHelper.FindResource<Color>("ColorTaskAppointment"),
                Icon = "\uF0EF",
                FontSizeGroup = 24,
            };

            // The folder entry's empty SubId is never read, since NewFolder takes no argument.
            TypeGroup typeFolder = new TypeGroup()
            {
                Id = TYPE_FOLDER,
                SubId = string.Empty,
                Description = AppResources.Publication,
                FontFamilyGroup = "MaterialCommunityIcons",
                ColorType = ResourceHelper.FindResource<Color>("AccentColor"),
                Icon = "\uF2C1",
                FontSizeGroup = 24,
            };

            // Subscription entry: Id TYPE_GROUP with SubId TYPE_MEETING ("2"), so selecting it
            // opens SubscriptionJoinPage instead of the group editor.
            TypeGroup typeGrp2 = new TypeGroup()
            {
                Id = TYPE_GROUP,
                Description = AppResources.Subscription,
                FontFamilyGroup = "MaterialCommunityIcons",
                ColorType = ResourceHelper.FindResource<Color>("ColorChannel"),
                Icon = "\uF0E6",
                FontSizeGroup = 24,
                SubId = TYPE_MEETING,
            };

            // numGrp must equal the number of entries added below, since the height loop counts
            // rows from it.
            int numGrp;
            // Meeting mode offers the meeting and the three task kinds only, in the order meeting,
            // appointment, simple task, reminder.
            if (type == TYPE_MEETING)
            {
                numGrp = 4;

                OptionsList.Add(typeMeeting);
                OptionsList.Add(typeTask3);
                OptionsList.Add(typeTask1);
                OptionsList.Add(typeTask2);
            }
            else
            {
                numGrp = 8;

                OptionsList.Add(typeGrp1);
                OptionsList.Add(typeGrpDiag2);
                OptionsList.Add(typeMeeting);
                OptionsList.Add(typeTask3);
                OptionsList.Add(typeTask1);
                OptionsList.Add(typeTask2);
                OptionsList.Add(typeFolder);
                OptionsList.Add(typeGrp2);
            }
            // Upper bound for the list: the window height less 100 for the rest of the page.
            double heightWinPage = AppShellViewModel.HeightWindow - 100;
            double height = 0;
            // Each row adds 56, but the bound is tested before adding, so the result can pass the
            // bound by one row. Example: HeightWindow 300 gives a bound of 200; heights go 56,
            // 112, 168, 224, then 224 > 200 stops the loop, so HeightList is 224 for either menu.
            // A tall window gives 8 × 56 = 448 or 4 × 56 = 224.
            for (int inum = 0; inum < numGrp; inum++)
            {
                if (height > heightWinPage)
                    break;
                else
                    height += 56;
            }
            HeightList = height;

            // Registers for the contact-selected message at construction, so a reply from
            // ContactSelectPage reaches UpdateContactSelected; the registration stays until
            // UnsubcribedEvents removes it.
            SubcribedEvents();
        }

        #region Messages

        /// <summary>
        /// Payload is a (type tag, UserProfile) tuple sent under the name of
        /// ContactSelectViewModel.SEND_UpdateContactSelected; the subscriber key is this instance.
        /// </summary>
        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string, UserProfile)>(this, nameof(ContactSelectViewModel.SEND_UpdateContactSelected), UpdateContactSelected);
        }

        /// <summary>
        /// Must use the same sender type, payload type and message name as the subscription, or
        /// MessagingCenter will not remove it.
        /// </summary>
        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string, UserProfile)>(this, nameof(ContactSelectViewModel.SEND_UpdateContactSelected));
        }

        #endregion Messages

        /// <summary>
        /// Chooses the glyph for a task. It first looks up the current user's membership in the
        /// task's member list; if that member exists, is not the assignee and is flagged
        /// IsInformed, a separate glyph wins over the task type. Otherwise TypeWF selects the same
        /// glyphs used by the three task entries in the constructor, and any other type yields an
        /// empty string.
        /// </summary>
        public static string GetIconTask(TaskObj taskObj)
        {
            GroupMember groupMember = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetGroupMember(taskObj.KeyMembers, AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser);
            if (groupMember != null && taskObj.AssignedTo != groupMember.KeyUser && groupMember.IsInformed)
            {
                return "\uF64E";
            }
            if (taskObj.TypeWF == TaskTypeWFEnum.Appointment)
            {
                // Activity
                return "\uF0EF";
            }
            else if (taskObj.TypeWF == TaskTypeWFEnum.SimpleTask)
            {
                return "\uF8A7";
            }
            else if (taskObj.TypeWF == TaskTypeWFEnum.Reminder)
            {
                return "\uF09F";
            }
            else
                return string.Empty;
        }

        #region Commands
        /// <summary>
        /// Expects SelectedItem to be a TypeGroup taken from OptionsList; an Id that matches none
        /// of the branches does nothing.
        /// </summary>
        public async override Task SelectedItemAction()
        {
            TypeGroup tGroup = (TypeGroup)SelectedItem;
            if(tGroup.Id == TYPE_GROUP)
            {
                await NewGroup(tGroup.SubId);
            }
            else if(tGroup.Id == TYPE_MEETING)
            {
                await NewMeeting();
            }
            else if (tGroup.Id == TYPE_TASK)
            {
                await NewTask(tGroup.SubId);
            }
            else if (tGroup.Id == TYPE_GROUP_DIALOG2)
            {
                await NewGroupDialog2();
            }
            else if (tGroup.Id == TYPE_FOLDER)
            {
                await NewFolder();
            }                    
        }

        
        /// <summary>
        /// ".." is a relative Shell route that pops the current page.
        /// </summary>
        private async Task Close()
        {
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// subId TYPE_MEETING means the Subscription entry, which opens the join page without
        /// setting any shared state; any other subId opens the group editor.
        /// </summary>
        private async Task NewGroup(string subId)
        {
            if (subId == TYPE_MEETING)
            {
                await Shell.Current.GoToAsync($"{nameof(SubscriptionJoinPage)}");
            }
            else
            {
                // The count and the group type are stored on AppShellViewModel before navigating,
                // so that the edition page finds them when it loads; the order matters because
                // GoToAsync starts that page.
                AppShellViewModel.SetCountClose(2);
                AppShellViewModel.SetGroup(TypeGroupViewModel.TYPE_GROUP, string.Empty, string.Empty);
                await Shell.Current.GoToAsync($"{nameof(GroupEditionPage)}");
            }
        }
        /// <summary>
        /// Sets the same shared state as NewGroup for the meeting type, and also stores false
        /// through SetParameterBool before the meeting editor opens.
        /// </summary>
        private async Task NewMeeting()
        {
            AppShellViewModel.SetCountClose(2);
            AppShellViewModel.SetGroup(TypeGroupViewModel.TYPE_MEETING, string.Empty, string.Empty);
            AppShellViewModel.SetParameterBool(false);
            await Shell.Current.GoToAsync($"{nameof(MeetingEditionPage)}");
        }
        /// <summary>
        /// typeTask is the bare enum name from the entry's SubId; it travels as the third SetGroup
        /// argument so the task editor knows which kind to create.
        /// </summary>
        private async Task NewTask(string typeTask)
        {
            AppShellViewModel.SetCountClose(2);
            AppShellViewModel.SetGroup(TypeGroupViewModel.TYPE_TASK, string.Empty, typeTask);
            AppShellViewModel.SetParameterBool(false);
            await Shell.Current.GoToAsync($"{nameof(TaskEditionPage)}");
        }

        /// <summary>
        /// Clears the shared parameter object and tags the flow as TYPE_GROUP_DIALOG2 before
        /// opening contact selection; no close count is set here, because UpdateContactSelected
        /// sets it when it opens the editor.
        /// </summary>
        private async Task NewGroupDialog2()
        {
            AppShellViewModel.SetParameterObject(null);
            AppShellViewModel.SetGroup(TypeGroupViewModel.TYPE_GROUP_DIALOG2, string.Empty, string.Empty);
            await Shell.Current.GoToAsync($"{nameof(ContactSelectPage)}");
        }

        /// <summary>
        /// Uses TYPE_FOLDER_PUB as the group type, not the numeric TYPE_FOLDER id that the menu
        /// entry carries.
        /// </summary>
        private async Task NewFolder()
        {
            AppShellViewModel.SetCountClose(2);
            AppShellViewModel.SetGroup(TYPE_FOLDER_PUB, string.Empty, string.Empty);
            await Shell.Current.GoToAsync($"{nameof(FolderEditionPubPage)}");
        }

        #endregion Commands


        /// <summary>
        /// Handles the contact chosen in ContactSelectPage. Messages tagged with any other type are
        /// ignored, so other flows that use the same message do not trigger this. If a dialogue
        /// between the chosen user and the current user already exists, the handler pops back and
        /// opens it; otherwise it opens the dialogue editor for a new one. Both branches queue
        /// their navigation onto the main thread, because Shell navigation has to run on the UI
        /// thread.
        /// </summary>
        private void UpdateContactSelected(object obj, (string, UserProfile) userProfileNew)
        {
            if (userProfileNew.Item1 != TYPE_GROUP_DIALOG2)
                return;

            // Looks up by the chosen contact's KeyUser and the current user's KeyUser; a null
            // result means no dialogue exists yet.
            GroupDialog2 group = _dataService.DataServiceGroups.GroupDialog2Exists(userProfileNew.Item2.KeyUser, _dataService.CurrentUser.KeyUser);
            if (group != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Pops one level before opening the existing dialogue, so the opened
                        // dialogue is not stacked on top of the page being left.
                        await Shell.Current.GoToAsync("..");

                        await GroupDialog2sViewModel.SelectedItemAction(group);
                    }
                    catch (Exception e1)
                    {
                    }
                });
                // Returns straight after queuing, so only one of the two branches ever navigates.
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Same preparation as the other create paths: close count, then group type,
                    // then the key, all set before GoToAsync opens the editor.
                    AppShellViewModel.SetCountClose(2);
                    // Open page
                    AppShellViewModel.SetGroup(TypeGroupViewModel.TYPE_GROUP_DIALOG2, string.Empty, string.Empty);
                    // Passes the profile's Key, not KeyUser, as the object key read by the
                    // dialogue editor.
                    AppShellViewModel.SetKeyObject(userProfileNew.Item2.Key);
                    await Shell.Current.GoToAsync($"{nameof(GroupDialog2EditionPage)}");
                }
                catch (Exception e1)
                {
                }
            });

        }

        #region StaticMethods

        /// <summary>
        /// Maps a type id to its storage table name; an unknown id, including null, returns an
        /// empty string.
        /// </summary>
        public static string GetNameTable(string idTypeGroup)
        {
            switch (idTypeGroup)
            {
                case TYPE_GROUP:
                    return "Groups";
                case TYPE_MEETING:
                    return "Meetings";
                case TYPE_TASK:
                    return "TaskObjs";
                case TYPE_FOLDER:
                    return "Folders";
                case TYPE_GROUP_DIALOG2:
                    return "GroupDialog2s";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// For tasks, subId is expected in the composite form id + "_" + enum name, not the bare
        /// name used in OptionsList. Example: GetName("3", "3_Reminder") returns TaskReminder,
        /// while GetName("3", "Reminder") falls through to Task. Any other id returns an empty
        /// string.
        /// </summary>
        public static string GetName(string idTypeGroup, string subId)
        {
            switch (idTypeGroup)
            {
                case TYPE_GROUP:
                    return AppResources.Group;
                case TYPE_MEETING:
                    return AppResources.Meeting;
                case TYPE_TASK:
                    if (idTypeGroup + "_" + TaskTypeWFEnum.Appointment.ToString() == subId)
                        return AppResources.TaskAppointment;
                    else if (idTypeGroup + "_" + TaskTypeWFEnum.Reminder.ToString() == subId)
                        return AppResources.TaskReminder;
                    else
                        return AppResources.Task;
                case TYPE_FOLDER:
                    return AppResources.Folder;
                case TYPE_GROUP_DIALOG2:
                    return AppResources.Contact;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same composite subId rule as GetName; groups, folders, dialogues and unknown
        /// ids have no alarm text and return an empty string.
        /// </summary>
        public static string GetAlarm(string idTypeGroup, string subId)
        {
            switch (idTypeGroup)
            {
                case TYPE_GROUP:
                    return string.Empty;
                case TYPE_MEETING:
                    return AppResources.AlarmEvent;
                case TYPE_TASK:
                    if (idTypeGroup + "_" + TaskTypeWFEnum.Appointment.ToString() == subId)
                        return AppResources.AlarmActivity;
                    else if (idTypeGroup + "_" + TaskTypeWFEnum.Reminder.ToString() == subId)
                        return AppResources.AlarmReminder;
                    else
                        return AppResources.AlarmTask;
                case TYPE_FOLDER:
                    return string.Empty;
                case TYPE_GROUP_DIALOG2:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// subType TYPE_MEETING marks the channel variant, matching the Subscription entry's SubId.
        /// Only groups and meetings have a default image: ("1", "2") gives IMAGE_DEFAULT_CHANNEL
        /// and ("2", "1") gives IMAGE_DEFAULT_MEETING.
        /// </summary>
        public static string GetImageDefault(string idTypeGroup, string subType)
        {
            switch (idTypeGroup)
            {
                case TYPE_GROUP:
                    if (subType == TYPE_MEETING)
                        return GroupNewViewModel.IMAGE_DEFAULT_CHANNEL;
                    else
                        return GroupNewViewModel.IMAGE_DEFAULT;
                case TYPE_MEETING:
                    if(subType == TYPE_MEETING)
                        return GroupNewViewModel.IMAGE_DEFAULT_MEETING_CHANNEL;
                    else
                        return GroupNewViewModel.IMAGE_DEFAULT_MEETING;
                case TYPE_TASK:
                    return string.Empty;
                case TYPE_FOLDER:
                    return string.Empty;
                case TYPE_GROUP_DIALOG2:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns a hard-coded deletion notice rather than a resource string. The language comes
        /// from an exact match of CultureTxt against "es" or "fr", and any other value gets
        /// English. Here taskType is the bare enum name, not the composite form used by GetName.
        /// </summary>
        public static string GetGroupDeletedText(string idTypeGroup, string taskType)
        {
            // Spanish branch: an unknown id, or a task subtype that matches none of the three
            // names, gives the generic item text.
            if (AppResources.CultureTxt == "es")
            {
                switch (idTypeGroup)
                {
                    case TYPE_FOLDER:
                        return "La carpeta ha sido eliminada.";
                    case TYPE_GROUP:
                        return "El grupo ha sido eliminado.";
                    case TYPE_GROUP_DIALOG2:
                        return "El diálogo ha sido eliminado.";
                    case TYPE_MEETING:
                        return "El evento ha sido eliminado.";
                    case TYPE_TASK:
                        if (taskType == TaskTypeWFEnum.SimpleTask.ToString())
                            return "La tarea ha sido eliminada.";
                        else if (taskType == TaskTypeWFEnum.Reminder.ToString())
                            return "El recordatorio ha sido eliminado.";
                        else if (taskType == TaskTypeWFEnum.Appointment.ToString())
                            return "La actividad ha sido eliminada.";
                        else
                            return "El elemento ha sido eliminado.";
                    default:
                        return "El elemento ha sido eliminado.";
                }
            }
            else if (AppResources.CultureTxt == "fr")
            {
                switch (idTypeGroup)
                {
                    case TYPE_FOLDER:
                        return "Le dossier a été supprimé.";
                    case TYPE_GROUP:
                        return "Le groupe a été supprimé.";
                    case TYPE_GROUP_DIALOG2:
                        return "Le dialogue a été supprimé.";
                    case TYPE_MEETING:
                        return "L'événement a été supprimé.";
                    case TYPE_TASK:
                        if (taskType == TaskTypeWFEnum.SimpleTask.ToString())
                            return "La tâche a été supprimée.";
                        else if (taskType == TaskTypeWFEnum.Reminder.ToString())
                            return "Le rappel a été supprimé.";
                        else if (taskType == TaskTypeWFEnum.Appointment.ToString())
                            return "L'activité a été supprimée.";
                        else
                            return "L'élément a été supprimé.";
                    default:
                        return "L'élément a été supprimé.";
                }
            }
            else
            {
                // English branch, used for every culture other than "es" and "fr".
                switch (idTypeGroup)
                {
                    case TYPE_FOLDER:
                        return "The folder has been deleted.";
                    case TYPE_GROUP:
                        return "The group has been deleted.";
                    case TYPE_GROUP_DIALOG2:
                        return "The dialogue has been deleted.";
                    case TYPE_MEETING:
                        return "The event has been deleted.";
                    case TYPE_TASK:
                        if (taskType == TaskTypeWFEnum.SimpleTask.ToString())
                            return "The task has been deleted.";
                        else if (taskType == TaskTypeWFEnum.Reminder.ToString())
                            return "The reminder has been deleted.";
                        else if (taskType == TaskTypeWFEnum.Appointment.ToString())
                            return "The activity has been deleted.";
                        else
                            return "The item has been deleted.";
                    default:
                        return "The item has been deleted.";
                }
            }
        }

        /// <summary>
        /// Builds a reminder that the item named nameGroup is waiting for the user's reply, with
        /// nameGroup filled in at {0} and the sentences joined by Environment.NewLine. The language
        /// is chosen as in GetGroupDeletedText, and taskType is again the bare enum name.
        /// </summary>
        public static string GetAlertAcceptText(string idTypeGroup, string taskType, string nameGroup)
        {
            if (AppResources.CultureTxt == "es")
            {
                // In the Spanish branch, folders, unknown ids and unmatched task subtypes return
                // ".".
                switch (idTypeGroup)
                {
                    case TYPE_FOLDER:
                        return ".";
                    case TYPE_GROUP:
                        return string.Format("Atención, el grupo '{0}' está esperando su repuesta. " + Environment.NewLine +
                            "Para recibir o enviar mensajes en ese grupo debe responder. " + Environment.NewLine + "Muchas gracias.", nameGroup); 
                    case TYPE_GROUP_DIALOG2:
                        return string.Format("Atención, el diálogo con '{0}' está esperando su repuesta. " + Environment.NewLine +
                            "Para recibir o enviar mensajes a esa persona debe responder. " + Environment.NewLine + "Muchas gracias.", nameGroup);
                    case TYPE_MEETING:
                        return string.Format("Atención, el evento '{0}' está esperando su repuesta. " + Environment.NewLine +
                            "Para recibir o enviar mensajes en ese grupo debe responder, incluso si tiene duda de poder asistir. " + Environment.NewLine + "Muchas gracias.", nameGroup);
                    case TYPE_TASK:
                        if (taskType == TaskTypeWFEnum.SimpleTask.ToString())
                            return string.Format("Atención, la tarea '{0}' está esperando su repuesta. " + Environment.NewLine +
                                "Responda para participar o no, y así la tarea puede avanzar. " + Environment.NewLine + "Muchas gracias.", nameGroup);
                        else if (taskType == TaskTypeWFEnum.Reminder.ToString())
                            return string.Format("Atención, el recordatorio '{0}' está esperando su repuesta. " + Environment.NewLine +
                                "Responda para participar o no, y así la organización puede avanzar. " + Environment.NewLine + "Muchas gracias.", nameGroup);
                        else if (taskType == TaskTypeWFEnum.Appointment.ToString())
                            return string.Format("Atención, la actividad '{0}' está esperando su repuesta. " + Environment.NewLine +
                                "Responda para participar o no, y así la organización puede avanzar. " + Environment.NewLine + "Muchas gracias.", nameGroup);
                        else
                            return ".";
                    default:
                        return ".";
                }
            }
            else if (AppResources.CultureTxt == "fr")
            {
                // French branch, with the same "." fallbacks as the Spanish one.
                switch (idTypeGroup)
                {
                    case TYPE_FOLDER:
                        return ".";
                    case TYPE_GROUP:
                        return string.Format("Attention, le groupe '{0}' attend votre réponse. " + Environment.NewLine +
                            "Pour recevoir ou envoyer des messages dans ce groupe, vous devez répondre. " + Environment.NewLine + "Nous vous remercions de votre attention.", nameGroup);
                    case TYPE_GROUP_DIALOG2:
                        return string.Format("Attention, le dialogue avec '{0}' attend votre réponse. " + Environment.NewLine +
                            "Pour recevoir ou envoyer des messages à cette personne, vous devez répondre. " + Environment.NewLine + "Nous vous remercions de votre attention.", nameGroup);
                    case TYPE_MEETING:
                        return string.Format("Attention, l'événement '{0}' attend votre réponse. " + Environment.NewLine +
                            "Pour recevoir ou envoyer des messages dans ce groupe, vous devez répondre, même si vous n'êtes pas sûr de pouvoir participer. " + Environment.NewLine + "Nous vous remercions de votre attention.", nameGroup);
                    case TYPE_TASK:
                        if (taskType == TaskTypeWFEnum.SimpleTask.ToString())
                            return string.Format("Attention, la tâche '{0}' attend votre réponse. " + Environment.NewLine +
                                "Veuillez répondre pour participer ou non, afin que la tâche puisse avancer. " + Environment.NewLine + "Nous vous remercions de votre attention.", nameGroup);
                        else if (taskType == TaskTypeWFEnum.Reminder.ToString())
                            return string.Format("Attention, le rappel '{0}' attend votre réponse. " + Environment.NewLine +
                                "Veuillez répondre pour participer ou non, afin que l'organisation puisse aller de l'avant. " + Environment.NewLine + "Nous vous remercions de votre attention.", nameGroup);
                        else if (taskType == TaskTypeWFEnum.Appointment.ToString())
                            return string.Format("Attention, l'activité '{0}' attend votre réponse. " + Environment.NewLine +
                                "Veuillez répondre pour participer ou non, afin que l'organisation puisse aller de l'avant. " + Environment.NewLine + "Nous vous remercions de votre attention.", nameGroup);
                        else
                            return ".";
                    default:
                        return ".";
                }
            }
            else
            {
                // English branch, used for any culture other than "es" and "fr".
                switch (idTypeGroup)
                {
                    case TYPE_FOLDER:
                        return ".";
                    case TYPE_GROUP:
                        return string.Format("Attention, the group '{0}' is waiting for your reply. " + Environment.NewLine +
                            "To receive or send messages in this group you must reply. " + Environment.NewLine + "Thank you.", nameGroup);
                    case TYPE_GROUP_DIALOG2:
                        return string.Format("Attention, the dialogue with '{0}' is waiting for your reply. " + Environment.NewLine +
                            "To receive or send messages to this person you must reply. " + Environment.NewLine + "Thank you.", nameGroup);
                    case TYPE_MEETING:
                        return string.Format("Attention, the event '{0}' is waiting for your reply. " + Environment.NewLine +
                            "To receive or send messages in this group you must reply, even if you have doubts about being able to attend. " + Environment.NewLine + "Thank you.", nameGroup);
                    case TYPE_TASK:
                        if (taskType == TaskTypeWFEnum.SimpleTask.ToString())
                            return string.Format("Attention, the task '{0}' is waiting for your reply. " + Environment.NewLine +
                                "Please reply to participate or not, so that the task can move forward." + Environment.NewLine + "Thank you.", nameGroup);
                        else if (taskType == TaskTypeWFEnum.Reminder.ToString())
                            return string.Format("Attention, the reminder '{0}' is waiting for your reply. " + Environment.NewLine +
                                "Please reply to participate or not, so that the organisation can move forward." + Environment.NewLine + "Thank you.", nameGroup);
                        else if (taskType == TaskTypeWFEnum.Appointment.ToString())
                            return string.Format("Attention, the activity '{0}' is waiting for your reply. " + Environment.NewLine +
                                "Please reply to participate or not, so that the organisation can move forward." + Environment.NewLine + "Thank you.", nameGroup);
                        else
                            return "The item has been deleted.";
                    default:
                        return "The item has been deleted.";
                }
            }
        }

        /// <summary>
        /// Returns the label of the link that opens the item, such as "View task". The language is
        /// chosen by exact CultureTxt match as above, and an unknown id or task subtype returns
        /// ".".
        /// </summary>
        public static string GetMessagaActionLink(string idTypeGroup, string taskType)
        {
            if (AppResources.CultureTxt == "es")
            {
                switch (idTypeGroup)
                {
                    case TYPE_FOLDER:
                        return "Ver carpeta";
                    case TYPE_GROUP:
                        return "Ver grupo";
                    case TYPE_GROUP_DIALOG2:
                        return "Ver diálogo";
                    case TYPE_MEETING:
                        return "Ver evento";
                    case TYPE_TASK:
                        if (taskType == TaskTypeWFEnum.SimpleTask.ToString())
                            return "Ver tarea";
                        else if (taskType == TaskTypeWFEnum.Reminder.ToString())
                            return "Ver recordatorio";
                        else if (taskType == TaskTypeWFEnum.Appointment.ToString())
                            return "Ver actividad";
                        else
                            return ".";
                    default:
                        return ".";
                }
            }
            else if (AppResources.CultureTxt == "fr")
            {
                // French labels, with the same case order and "." fallbacks.
                switch (idTypeGroup)
                {
                    case TYPE_FOLDER:
                        return "Voir le dossier";
                    case TYPE_GROUP:
                        return "Voir le groupe";
                    case TYPE_GROUP_DIALOG2:
                        return "Voir le dialogue";
                    case TYPE_MEETING:
                        return "Voir l'événement";
                    case TYPE_TASK:
                        if (taskType == TaskTypeWFEnum.SimpleTask.ToString())
                            return "Voir tâche";
                        else if (taskType == TaskTypeWFEnum.Reminder.ToString())
                            return "Voir le rappel";
                        else if (taskType == TaskTypeWFEnum.Appointment.ToString())
                            return "Voir activité";
                        else
                            return ".";
                    default:
                        return ".";
                }
            }
            else
            {
                // English labels, used for every other culture value.
                switch (idTypeGroup)
                {
                    case TYPE_FOLDER:
                        return "View folder";
                    case TYPE_GROUP:
                        return "View group";
                    case TYPE_GROUP_DIALOG2:
                        return "View dialogue";
                    case TYPE_MEETING:
                        return "View event";
                    case TYPE_TASK:
                        if (taskType == TaskTypeWFEnum.SimpleTask.ToString())
                            return "View task";
                        else if (taskType == TaskTypeWFEnum.Reminder.ToString())
                            return "View reminder";
                        else if (taskType == TaskTypeWFEnum.Appointment.ToString())
                            return "View activity";
                        else
                            return ".";
                    default:
                        return ".";
                }
            }
        }
        #endregion StaticMethods
    }
}
