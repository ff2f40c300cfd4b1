/*
 * Drives the group detail screen: it exposes the group's subscription toggles and the new event
 * and new publication buttons as commands, and keeps the shown group in step with stored changes.
 * Init, which calls the base first, builds the commands, so bindings find them null until then. A
 * subscription change asks for confirmation, then writes the permission and a queued
 * SENDPERMISGROUP operation in one local transaction before syncing. While the view is read-only
 * it listens on the messaging center for updates to the same group, reloads it and raises
 * NameGroupChangedEvent when the name differs.
 */
using ZaltaZo.Resx;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class GroupParams : ParamsGeneral
    {
        /// <summary>
        /// Setting the group also stores it as IGroupGeneral, so the base class and this class work
        /// on the same object.
        /// </summary>
        public Group Group
        {
            get => _group;
            set
            {
                _group = value;
                IGroupGeneral = _group;
            }
        }
        private Group _group;


        public bool IsReadOnlyNeedAcceptance { get; set; } = true;
        public TypeGroup ButtonEvent { get; set; } = new TypeGroup();
        public TypeGroup ButtonPublish { get; set; } = new TypeGroup();

        /// <summary>
        /// Raised with null sender and null arguments, only after an update message has changed the
        /// name of the shown group.
        /// </summary>
        public event EventHandler NameGroupChangedEvent;

        protected Command _changeMessagesCommand;
        protected Command _changeFoldersCommand;
        protected Command _changeMeetingsCommand;
        protected Command _newEventCommand;
        protected Command _newPublishCommand;

        public ICommand ChangeMessagesCommand
        {
            get { return _changeMessagesCommand; }
        }
        public ICommand ChangeFoldersCommand
        {
            get { return _changeFoldersCommand; }
        }
        public ICommand ChangeMeetingsCommand
        {
            get { return _changeMeetingsCommand; }
        }
        public ICommand NewEventCommand
        {
            get { return _newEventCommand; }
        }
        public ICommand NewPublishCommand
        {
            get { return _newPublishCommand; }
        }
        /// <summary>
        /// True while the event button has no description, in which case the event and publication
        /// buttons are meant to stay hidden.
        /// </summary>
        public bool ButtonEventPublishIsNotVisible
        {
            get
            {
                return string.IsNullOrEmpty(ButtonEvent.Description);
            }
        }
        /// <summary>
        /// The three subscription commands pass 1, 2 or 3, which ReceiveElementChangedAsync maps to
        /// messages, folders or meetings.
        /// </summary>
        public override void Init(IDataService ds, IDataREST dataRest, string idTypeGroup, string subType, string keyMembers, OperationType type)
        {
            base.Init(ds, dataRest, idTypeGroup, subType, keyMembers, type);

            _changeMessagesCommand = new Command(async () => await ReceiveElementChangedAsync(1));
            _changeFoldersCommand = new Command(async () => await ReceiveElementChangedAsync(2));
            _changeMeetingsCommand = new Command(async () => await ReceiveElementChangedAsync(3));
            // The event and publication commands exist only for a normal group with subtype "2";
            // for any other group they stay null.
            if (idTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP && subType == "2")
            {
                _newEventCommand = new Command(async () => await NewEventPublish(1, this.Group));
                _newPublishCommand = new Command(async () => await NewEventPublish(2, this.Group));
            }
        }
        /// <summary>
        /// Reads the current flag for the chosen kind, confirms when it is off, then records the
        /// new value locally and sends it to the server. A type other than 1, 2 or 3 returns
        /// without doing anything.
        /// </summary>
        private async Task ReceiveElementChangedAsync(int type)
        {
            bool inTrans = false;
            try
            {
                string question = string.Empty;
                bool result = false;
                string instruction = string.Empty;

                
                if (type == 1)
                {
                    question = string.Format(AppResources.SubscriptionQuestion, AppResources.SubscriptionMessages);
                    result = this.Group.SendMessages;
                    instruction = "SendMessages";
                }
                else if (type == 2)
                {
                    question = string.Format(AppResources.SubscriptionQuestion, AppResources.SubscriptionFolders);
                    result = this.Group.SendFolders;
                    instruction = "SendFolders";
                }
                else if (type == 3)
                {
                    question = string.Format(AppResources.SubscriptionQuestion, AppResources.SubscriptionEvents);
                    result = this.Group.SendMeetings;
                    instruction = "SendMeetings";
                }
                else
                    return;

                // A flag that is off needs a yes answer. On a no answer the flag is set back to
                // true and nothing is stored or sent.
                if (!result)
                {
                    if (!await DialogService.MessageQuestionYesNo(AppResources.Subscription, question))
                    {
                        if (type == 1)
                            this.Group.SendMessages = true;
                        else if (type == 2)
                            this.Group.SendFolders = true;
                        else if (type == 3)
                            this.Group.SendMeetings = true;
                        return;
                    }
                }

                // The operation text is the lowercased instruction, an empty field, the member key
                // and 1 or 0. For example, SendMessages turned off with key K gives
                // "sendmessages;;K;0".
                string resultText = result ? "1" : "0";
                OperationToSend opertationPermis = new OperationToSend
                {
                    JsonOperation = instruction.ToLower() + ";;" + this.Group.KeyMembers + ";" + resultText,
                    ObjectName = "UserProfiles",
                    IdTypeGroup = string.Empty,
                    TypeOperation = nameof(ProcessEnum.SENDPERMISGROUP)
                };
                opertationPermis.SetKey(_dataService.GroupMySelf.KeyGroup, _dataService);


                // The permission update and the queued operation are committed together, so the
                // local flag is never stored without the operation that sends it.
                await _dataService.TransactionInit();
                inTrans = true;

                _dataService.DataServiceGroups.UpdateGroupPermis(this.Group.KeyGroup, instruction, result);
                _dataService.Insert<OperationToSend>(opertationPermis);

                _dataService.TransactionCommit();
                // Cleared right after the commit, so a failure in the sync below does not attempt
                // a rollback of data that is already committed.
                inTrans = false;

                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception ex)
            {
                // A failure between TransactionInit and the commit undoes both writes. The
                // exception itself is not passed on to the caller.
                if (inTrans)
                {
                    _dataService.TransactionRollback();
                    inTrans = false;
                }
            }
        }

        /// <summary>
        /// The subscription is made only in read-only mode, and UnsubcribedEvents checks the same
        /// flag, so the two calls stay paired as long as IsReadOnly does not change between them.
        /// </summary>
        public override void SubcribedEvents()
        {
            base.SubcribedEvents();
            if (IsReadOnly)
                MessagingCenter.Subscribe<object, (string objDb, string objId, GroupTypeOperation op)>(this, "SEND_OperationGroupObj", OperationGroupObj);
        }
        public override void UnsubcribedEvents()
        {
            base.UnsubcribedEvents();
            if (IsReadOnly)
                MessagingCenter.Unsubscribe<object, (string objDb, string objId, GroupTypeOperation op)>(this, "SEND_OperationGroupObj");
        }
        /// <summary>
        /// Acts only on Update messages whose id matches the shown group. The group is then
        /// reloaded from the data service, and a missing record is ignored.
        /// </summary>
        private void OperationGroupObj(object objDb, (string objDb, string objId, GroupTypeOperation op) groupNew)
        {
            if (this.Group == null)
                return;
            if (groupNew.op == GroupTypeOperation.Update)
            {
                if (this.Group.KeyGroup == groupNew.objId)
                {
                    Group group = _dataService.DataServiceGroups.GetGroup(groupNew.objId);
                    if (group == null)
                        return;


                    // The name is compared before CopyData takes the values of the reloaded group,
                    // so the result reflects the change.
                    bool isChangeName = group.Name != this.Group.Name;

                    Group.CopyData(group);
                    // Clearing ImageGroup first makes the next assignment a change even when the
                    // local photo path is the same.
                    this.ImageGroup = "";
                    this.ImageGroup = Group.PhotoGroupLocal;


                    if (isChangeName)
                    {
                        NameGroupChangedEvent?.Invoke(null, null);
                    }
                }
            }
        }
        /// <summary>
        /// Static, so it can be called without a view model. It sets the shell's shared parameters
        /// and then navigates. A num of 1 opens the meeting editor with group type "2", and any
        /// other value opens the publication folder editor with group "Pub". A null group does
        /// nothing, and errors during navigation are swallowed.
        /// </summary>
        public static async Task NewEventPublish(int num, Group group)
        {
            try
            {
                if (group == null)
                    return;

                if (num == 1)
                {
                    AppShellViewModel.SetCountClose(1);
                    AppShellViewModel.SetGroup("2", string.Empty, string.Empty);
                    AppShellViewModel.SetParameterBool(false);
                    AppShellViewModel.SetParameterObject(group);
                    await Shell.Current.GoToAsync(nameof(SubscriptionMeetingEditionPage));
                }
                else
                {
                    AppShellViewModel.SetCountClose(1);
                    AppShellViewModel.SetGroup("Pub", string.Empty, string.Empty);
                    AppShellViewModel.SetParameterObject2(group);
                    await Shell.Current.GoToAsync(nameof(FolderEditionPubPage));
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
