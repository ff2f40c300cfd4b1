/*
 * Drives a four-tab task page (messages, task info, members, folders). The constructor reads the
 * current group key from the shell, loads the task and builds one child view model per tab, all
 * sharing the same TaskObj. ChangeView shows the chosen child, hides the others, stores the tab
 * name on AppShellRoutes and raises TabChangedEvent. EditGroupCommand opens an edition page that
 * depends on the current tab and on whether the user is the group admin, handing parameters
 * through AppShellViewModel setters before Shell navigation. BackCommand rejects the task: it asks
 * for a reason, sends it as a message and finalizes the task only if the send succeeds.
 */
using System;
using System.Threading.Tasks;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// View Model para Tarefa - TaskPage
    /// </summary>
    public class TaskViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the exposed ICommand properties; the constructor creates all three.
        /// </summary>
        private Command _tabSelectedCommand;
        private Command _editGroupCommand;
        protected Command _backCommand;
        /// <summary>
        /// Envento de mudança de Aba
        /// </summary>
        public event EventHandler TabChangedEvent;
        /// <summary>
        /// ViewModel das Mensagens
        /// </summary>
        public GroupMessagesViewModel Messages { get; private set; }
        /// <summary>
        /// ViewModel be edição de reunião
        /// </summary>
        public TaskEditionViewModel TaskInfo { get; private set; }
        /// <summary>
        /// ViewModel dos de membros
        /// </summary>
        public GroupMembersViewModel Members { get; private set; }
        /// <summary>
        /// ViewModel dos de pastas / imagens
        /// </summary>
        public GroupFoldersViewModel Folders { get; private set; }

        /// <summary>
        /// Tarefa
        /// </summary>
        public TaskObj TaskObj { get; private set; }

        /// <summary>
        /// Posição Atual das Abas
        /// 0 = Mensagems
        /// 1 = Tarefas
        /// 2 = Membros
        /// 3 = Pastas / Imagens
        /// </summary>
        public int PositionNow { get; private set; } = -1;

        /// <summary>
        /// Comando de seleção da Aba
        /// </summary>
        public System.Windows.Input.ICommand TabSelectedCommand => _tabSelectedCommand;

        /// <summary>
        /// Pode Editar/Excluir
        /// </summary>
        public bool CanEdit { set; get; }

        /// <summary>
        /// COmando de edição do grupo/membros
        /// </summary>
        public System.Windows.Input.ICommand EditGroupCommand => _editGroupCommand;

        /// <summary>
        /// Comando de Voltar
        /// </summary>
        public System.Windows.Input.ICommand BackCommand => _backCommand;

        /// <summary>
        /// Titulo para tipo de tarefa
        /// </summary>
        public string TitleTask
        {
            get
            {
                // The title follows the workflow type of the task held by the edition view model,
                // not TaskObj, so each link in that chain is checked for null first.
                if (TaskInfo != null && TaskInfo.Params != null && TaskInfo.Params.TaskObj != null)
                    return TaskObj.GetTitleTaskText(TaskInfo.Params.TaskObj.TypeWF);
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Retorna o icone do tipo da tarefa
        /// </summary>
        public string IconTypeTask
        {
            get
            {
                // Bindings get an empty string when no task is loaded.
                if (TaskObj != null)
                    return TypeGroupViewModel.GetIconTask(TaskObj);
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Construtor Reunião
        /// </summary>
        public TaskViewModel()
        {
            // Only the group key is used from the shell's current group tuple; the other two
            // elements are discarded.
            var (_, keyGroup, __) = AppShellViewModel.GetGroup();
            // The task is looked up by that group key, and construction stops with an exception
            // rather than building tabs without a task.
            TaskObj = _dataService.DataServiceGroups.GetTaskObj(keyGroup);
            if (TaskObj == null) throw new Exception("TaskObj null");
            TaskObj.AssignPhotoGroupLocal(false);
            Title = TaskObj.Name;
            // Every tab view model receives the same TaskObj instance.
            Messages = new GroupMessagesViewModel(TaskObj);
            TaskInfo = new TaskEditionViewModel(TaskObj, true);
            Members = new GroupMembersViewModel(TaskObj, true);
            Folders = new GroupFoldersViewModel(TaskObj);
            // Must run after TaskObj is loaded, because it reads the deletion flag and KeyMembers.
            CanEditEvaluate();

            // The tab parameter arrives as a string and is converted to a number; for example "2"
            // selects Members. A non-numeric parameter makes Convert throw.
            _tabSelectedCommand = new Command<string>((p) => ChangeView(Convert.ToInt16(p)));
            _editGroupCommand = new Command(async () => await EditGroup());
            _backCommand = new Command(async () => await BackTask());

            // PositionNow starts at -1, so this branch always runs here. CountMessagesNew = 3
            // opens Messages (0), and 0 opens task info (1).
            if (PositionNow == -1)
            {
                if (TaskObj.CountMessagesNew > 0)
                {
                    PositionNow = 0;
                }
                else
                {
                    PositionNow = 1;
                }
            }
            // This runs inside the constructor, so no handler can be attached to TabChangedEvent
            // yet when this first call raises it.
            ChangeView(PositionNow);
        }

        /// <summary>
        /// Avalia se pode Editar/Excluir
        /// </summary>
        public void CanEditEvaluate()
        {
            // A task removed on the server is never editable, whatever the user's role.
            if (TaskObj.IsDeletedFromServer)
            {
                CanEdit = false;
            }
            else
            {
                // Otherwise edit rights come from the current user's membership record in the
                // task's member list.
                var gm = _dataService.DataServiceGroups.GetGroupMember(TaskObj.KeyMembers, _dataService.CurrentUser.KeyUser);
                CanEdit = gm.IsAdmin;
            }
        }

        /// <summary>
        /// Desinscreve todos os Events
        /// </summary>
        public override void UnsubcribedEvents()
        {
            // Each child releases its own subscriptions before this view model drops its own
            // MessagingCenter registration.
            Messages.UnsubcribedEvents();
            TaskInfo.UnsubcribedEvents();
            Members.UnsubcribedEvents();
            if (Folders != null)
                Folders.UnsubcribedEvents();
            MessagingCenter.Unsubscribe<object, (string keyGroup, string keyMember, string keyAdmin)>(this, "GMChangeAdmin");
        }

        /// <summary>
        /// Troca a Aba
        /// </summary>
        /// <param name="position">
        /// 0 = Mensagems
        /// 1 = Tarefas
        /// 2 = Membros
        /// 3 = Pastas / Imagens
        /// </param>
        public void ChangeView(int position)
        {
            // The position is stored first because EditGroup branches on PositionNow. A value
            // outside 0–3 only updates PositionNow and leaves every visibility flag as it was.
            PositionNow = position;
            switch (PositionNow)
            {
                case 0:
                    Messages.IsVisibleViewModel = true;
                    TaskInfo.IsVisibleViewModel = false;
                    Members.IsVisibleViewModel = false;
                    if (Folders != null)
                        Folders.IsVisibleViewModel = false;
                    // The active tab name is kept globally on AppShellRoutes for code outside this
                    // view model.
                    AppShellRoutes.PageTabNow = "Messages";
                    // Handlers receive the tab index as the boxed sender with null event args, so
                    // they must cast the sender to int.
                    TabChangedEvent?.Invoke(0, null);
                    break;
                case 1:
                    TaskInfo.IsVisibleViewModel = true;
                    Messages.IsVisibleViewModel = false;
                    Members.IsVisibleViewModel = false;
                    if (Folders != null)
                        Folders.IsVisibleViewModel = false;
                    AppShellRoutes.PageTabNow = "MeetingInfo";
                    TabChangedEvent?.Invoke(1, null);
                    break;
                case 2:
                    Members.IsVisibleViewModel = true;
                    Messages.IsVisibleViewModel = false;
                    TaskInfo.IsVisibleViewModel = false;
                    if (Folders != null)
                        Folders.IsVisibleViewModel = false;
                    AppShellRoutes.PageTabNow = "Members";
                    TabChangedEvent?.Invoke(2, null);
                    break;
                case 3:
                    if (Folders != null)
                        Folders.IsVisibleViewModel = true;
                    Messages.IsVisibleViewModel = false;
                    TaskInfo.IsVisibleViewModel = false;
                    Members.IsVisibleViewModel = false;
                    AppShellRoutes.PageTabNow = "Folders";
                    TabChangedEvent?.Invoke(3, null);
                    break;
            }
        }

        /// <summary>
        /// Editar
        /// </summary>
        private async Task EditGroup()
        {
            // Admin status is recomputed from the member list's admin key instead of using
            // CanEdit, so this check does not look at IsDeletedFromServer.
            var isAdmin = _dataService.CurrentUser.KeyUser == _dataService.DataServiceGroups.GetAdminKeyUser(TaskObj.KeyMembers);
            // On the task info tab, only the admin may open task edition.
            if (PositionNow == 1 && isAdmin)
            {
                bool isGo = true;
                // Reopening a cancelled or ended task needs a yes/no confirmation that names the
                // current state and the task kind. A task in any other state goes straight on.
                if (TaskObj.StateTaskObj == StateTaskObjEnum.GetStateCancelId() || TaskObj.StateTaskObj == StateTaskObjEnum.GetStateEndedId())
                {
                    isGo = await DialogService.MessageQuestionYesNo(Title, string.Format(AppResources.TaskQuestionGoBack, StateTaskObjEnum.GetText(TaskObj.StateTaskObj), TaskObj.GetTheTaskText(TaskObj.TypeWF, true)));
                }
                if (isGo)
                {
                    // These shell setters carry the group and flags to the next page, so they must
                    // run before GoToAsync. The bool is true when the task was cancelled or ended.
                    AppShellViewModel.SetGroup(TaskObj.IdTypeGroup, TaskObj.KeyGroup, string.Empty);
                    AppShellViewModel.SetCountClose(1);
                    AppShellViewModel.SetParameterBool(TaskObj.StateTaskObj == StateTaskObjEnum.GetStateCancelId() || TaskObj.StateTaskObj == StateTaskObjEnum.GetStateEndedId());
                    await Xamarin.Forms.Shell.Current.GoToAsync("TaskEditionPage");
                }
            }
            else
            if (PositionNow == 2 && isAdmin)
            {
                // On the members tab, only the admin opens member management, and any leftover
                // parameter object is cleared first.
                AppShellViewModel.SetGroup(TaskObj.IdTypeGroup, TaskObj.KeyGroup, string.Empty);
                AppShellViewModel.SetParameterObject(null);
                await Xamarin.Forms.Shell.Current.GoToAsync("GroupMembersPage");
            }
            else
            if (PositionNow == 3)
            {
                // On the folders tab, a folder may be added by the admin, or by any member when
                // the member list is public and writing is not limited to admins. Neither is
                // allowed once the task is deleted from the server.
                var go = false;
                if (TaskObj.IsDeletedFromServer == false)
                {
                    if (isAdmin)
                    {
                        go = true;
                    }
                    else
                    {
                        if (TaskObj.MembershipListIsPrivate == false && TaskObj.OnlyAdminCanWrite == false)
                        {
                            go = true;
                        }
                    }
                }
                if (go && Folders != null)
                {
                    // Folders are capped at 20: with Count = 20 or more, a message is shown
                    // instead of navigating.
                    if (Folders != null && Folders.Folders != null && Folders.Folders.Count > 19)
                    {
                        DialogService.MessageSimple(Title, AppResources.GroupCountFolders);
                    }
                    else
                    {
                        // The folder edition page receives group type "4" with empty keys and the
                        // task as its parameter object.
                        AppShellViewModel.SetGroup("4", string.Empty, string.Empty);
                        AppShellViewModel.SetParameterObject(TaskObj);
                        await Xamarin.Forms.Shell.Current.GoToAsync("FolderEditionPubPage");
                    }
                }
            }
        }

        /// <summary>
        /// Voltar
        /// </summary>
        private async Task BackTask()
        {
            // When the edition view model holds a task, rejecting needs a FinishedBy user; with
            // none set, the command does nothing.
            if (TaskInfo.Params.TaskObj != null)
            {
                if (string.IsNullOrEmpty(TaskInfo.Params.TaskObj.FinishedBy))
                {
                    return;
                }
                else
                {
                    // The finisher must still be in the task's member list for the rejection to go
                    // on.
                    var gm = _dataService.DataServiceGroups.GetGroupMember(TaskInfo.Params.TaskObj.KeyMembers, TaskInfo.Params.TaskObj.FinishedBy);
                    if (gm == null)
                    {
                        // If the finisher left, their profile is looked up by their key plus "_1"
                        // to name them in a warning, and the rejection stops either way.
                        var u = _dataService.DataServiceUserProfile.GetUserProfile(TaskInfo.Params.TaskObj.FinishedBy + "_1");
                        if (u != null)
                            DialogService.MessageSimple(Title, string.Format(AppResources.TaskRejectedNotMember, u.Nickname));
                        return;
                    }
                }
            }
            var gms = new GroupMessagesSend();
            // Item1 must be true to continue, and Item2 holds the reason typed in the prompt,
            // which may be empty.
            var res = await gms.GetMessage(AppResources.TaskReasonForReject);
            if (res.Item1 == true)
            {
                // The reason goes on a new line below the standard rejected-task text; with no
                // reason, only that text is sent.
                if (!string.IsNullOrEmpty(res.Item2))
                {
                    Messages.TextToSend = TaskObj.GetRejectedTaskText(TaskInfo.Params.TaskObj.TypeWF) + Environment.NewLine + res.Item2;
                }
                else
                {
                    Messages.TextToSend = TaskObj.GetRejectedTaskText(TaskInfo.Params.TaskObj.TypeWF);
                }
                // The task is finalized only after the rejection message has been sent, so a
                // failed send leaves the task state unchanged.
                if (await Messages.SendMessageAsync(false, false))
                {
                    await TaskInfo.Params.FinalizeTask(3, true, string.Empty, string.Empty);
                }
            }
        }
    }
}
