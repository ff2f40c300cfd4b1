/*
 * Runs the action menu for one tapped chat message and the attachment menu of a group
 * conversation, plus the static helpers those actions share for viewing, sharing, private replies
 * and moving message files between local storage and Azure Blob Storage. ProcessActionMessage
 * stores the message, builds its option labels with GetOptionsMessage, shows them through
 * DialogService and dispatches on the chosen label by comparing it with the same localized strings
 * used to build the menu. Actions that open a page first hand their inputs to AppShellViewModel's
 * parameter setters and then navigate with Shell. Attachment files live under
 * DirectoryImages()/keyGroup/Messages, and the blob upload and download check with IsPathInside
 * that the group key and file name stay inside that folder. Many actions catch exceptions and end
 * without a result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo;

/// <summary>
/// Instance members work on the message stored by the latest ProcessActionMessage call and on the
/// parent conversation. Static members take everything as arguments, so other view models can call
/// them without an instance.
/// </summary>
public class MessageActionsViewModel : ObservableObject
{
    /// <summary>
    /// Dialog title, set as a side effect of GetOptionsMessage or GetOptionsPlus and then read when
    /// the action sheet or a follow-up message is shown.
    /// </summary>
    string _title;
    /// <summary>
    /// Message from the latest ProcessActionMessage call. CopyMessageAsync, ReplayMessage, the
    /// parameterless ReplayMessagePrivate and ForwardMessage read it, so ProcessActionMessage must
    /// have run first.
    /// </summary>
    Message _msg;

    /// <summary>
    /// Conversation that supplies the message list, the forward-selection flag and the delete,
    /// update and send operations.
    /// </summary>
    readonly GroupMessagesViewModel _parent;

    public MessageActionsViewModel(GroupMessagesViewModel parent)
    {
        _parent = parent;
    }

    public string Title
    {
        get => _title;
        // SetProperty stores the value and raises change notification for bindings.
        set => SetProperty(ref _title, value);
    }

    /// <summary>
    /// When forward selection is active, a tap only toggles the message's check state. Otherwise
    /// the option sheet is shown and the chosen label is matched against the localized labels. A
    /// dismissed sheet or an unknown label matches no branch and does nothing.
    /// </summary>
    public async Task ProcessActionMessage(Message msg)
    {
        try
        {
            _msg = msg;

            // In forward mode the tap selects or deselects the message for forwarding, and no menu
            // appears.
            if (_parent.IsForward)
            {
                _msg.IsForwardChecked = !_msg.IsForwardChecked;
                return;
            }

            // GetOptionsMessage also sets Title, so it must run before Title is passed to the
            // action sheet.
            string[] optionsMessage = GetOptionsMessage();
            string action = await DialogService.MessageActionSheetAsync(Title, optionsMessage);

            if (action == AppResources.MessageActionCopy)
            {
                await CopyMessageAsync();
            }

            else if (action == AppResources.MessageActionDelete)
            {
                // The false and true flags choose between deleting locally and deleting for every
                // member. The second option is only offered to the author.
                await _parent.DeleteMessage(_msg, false);
            }

            else if (action == AppResources.MessageActionDeleteForAll)
            {
                await _parent.DeleteMessage(_msg, true);
            }

            else if (action == AppResources.MessageActionHyperlink
            || action == TypeGroupViewModel.GetMessagaActionLink("1", string.Empty)
            || action == TypeGroupViewModel.GetMessagaActionLink("5", string.Empty)
            || action == TypeGroupViewModel.GetMessagaActionLink("2", string.Empty)
            || action == TypeGroupViewModel.GetMessagaActionLink("4", string.Empty)
            || action == TypeGroupViewModel.GetMessagaActionLink("3", TaskTypeWFEnum.SimpleTask.ToString())
            || action == TypeGroupViewModel.GetMessagaActionLink("3", TaskTypeWFEnum.Appointment.ToString())
            || action == TypeGroupViewModel.GetMessagaActionLink("3", TaskTypeWFEnum.Reminder.ToString()))
            {
                // Link labels are rebuilt with the same arguments GetOptionsMessage used, so the
                // comparison matches whichever link label was shown. Type 3 links produce a
                // different label for each task type, so all three variants are checked.
                await ProcessLink(_msg);
            }

            else if (action == AppResources.MessageActionReply)
            {
                ReplayMessage();
            }

            else if (action == AppResources.MessageActionReplyPrivate)
            {
                await ReplayMessagePrivate();
            }

            else if (action == AppResources.MessageActionForward)
            {
                ForwardMessage();
            }

            else if (action == AppResources.MessageActionViewImage)
            {
                // Image, audio and document viewing share ViewContent, which picks the page from
                // the message type.
                await ViewContent(_msg);
            }

            else if (action == AppResources.MessageActionViewAudio)
            {
                await ViewContent(_msg);
            }

            else if (action == AppResources.MessageActionViewDocument)
            {
                await ViewContent(_msg);
            }

            else if (action == AppResources.MessageActionViewLocation)
            {
                await ViewLocation(_parent, _msg);
            }

            else if (action == AppResources.MessageActionShare)
            {
                // Text messages share their body. Other messages share their local file only when
                // ImageSource is set. Location messages never reach here because the Share option
                // is not added for them.
                if (_msg.TypeMessage == MessageEnum.Text)
                {
                    await ShareText(_msg.Body, "Pelican");
                }

                else if (!string.IsNullOrEmpty(_msg.ImageSource))
                {
                    await ShareDocument(_msg.ImageSourceLocal, "Pelican");
                }
            }

            else if (action == AppResources.MessageCancelAlert)
            {
                (bool, string[]) processAlert = HasLink(_msg.Link);

                // When the message carries a link, the alert is cancelled for the linked group
                // (type and key from the link). Otherwise it is cancelled for the message's own
                // group.
                if (processAlert.Item1)
                {
                    AppShellViewModel.DatabaseInstance.DataServiceGroups.SetAcceptedNotAlert(TypeGroupViewModel.GetNameTable(processAlert.Item2[0]), processAlert.Item2[1], true);
                }

                else
                {
                    AppShellViewModel.DatabaseInstance.DataServiceGroups.SetAcceptedNotAlert(TypeGroupViewModel.GetNameTable(_msg.IdTypeGroup), _msg.KeyGroup, true);
                }
                DialogService.MessageSimple(Title, AppResources.MessageCancelAlertDone);
            }

            else if (action == AppResources.MessageActionEdit)
            {
                // Editing is delegated to the parent, which owns the message list.
                if (_parent != null)
                {
                    await _parent.UpdateMessage(_msg);
                }
            }

        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Builds the list a viewer pages through, with all messages of the same type as msg in
    /// conversation order, and returns msg's index in it. Example: with messages text, image A,
    /// text, image B, tapping B gives ([A path, B path], 1). An audio entry is
    /// "localPath;VideoSource", a document entry is "localPath;Body" and a location entry is
    /// VideoSource.
    /// </summary>
    public static (List<string>, int) GetListScroll(GroupMessagesViewModel parent, Message msg)
    {
        var listMessages = parent.Messages.Where(m => m.TypeMessage == msg.TypeMessage).ToList();

        var position = listMessages.IndexOf(msg);

        // A message not in the parent's list yields an empty list and index 0.
        if (position < 0)
        {
            return (new List<string>(), 0);
        }

        List<string> listOut = new();

        foreach (Message m in listMessages)
        {
            // Branches on msg's type instead of m's. Every m has the same type after the filter
            // above, so the result is the same.
            if (msg.TypeMessage == MessageEnum.Image)
            {
                listOut.Add(m.ImageSourceLocal);
            }

            else if (msg.TypeMessage == MessageEnum.Audio)
            {
                listOut.Add(m.ImageSourceLocal + ";" + m.VideoSource);
            }

            else if (msg.TypeMessage == MessageEnum.Document)
            {
                listOut.Add(m.ImageSourceLocal + ";" + m.Body);
            }

            else if (msg.TypeMessage == MessageEnum.Location)
            {
                listOut.Add(m.VideoSource);
            }
        }

        return (listOut, position);

    }

    /// <summary>
    /// Opens the map read-only on the tapped location, with every location message of the
    /// conversation as the scroll list.
    /// </summary>
    public static async Task ViewLocation(GroupMessagesViewModel parent, Message msg)
    {
        try
        {
            var listParameter = GetListScroll(parent, msg);

            await LocationAttachmentAsync(parent, listParameter.Item1, listParameter.Item2, true, string.Empty);

        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Opens the image, audio or document viewer on the tapped message, with its siblings of the
    /// same type as a scrollable list. Nothing happens without a local file path or a parent.
    /// </summary>
    public async Task ViewContent(Message msg)
    {
        try
        {
            if (msg != null && !string.IsNullOrEmpty(msg.ImageSourceLocal) && _parent != null)
            {
                var listParameter = GetListScroll(_parent, msg);

                // The list and the start index (as text) are stored before navigating, the same
                // handoff ViewImageOne and LocationAttachmentAsync use.
                AppShellViewModel.SetParameterObject(listParameter.Item1);
                AppShellViewModel.SetParameterTxt(listParameter.Item2.ToString());

                if (msg.TypeMessage == MessageEnum.Image)
                {
                    await Shell.Current.GoToAsync(nameof(ImagePage));
                }

                else if (msg.TypeMessage == MessageEnum.Audio)
                {
                    await Shell.Current.GoToAsync(nameof(AudioPage));
                }

                else if (msg.TypeMessage == MessageEnum.Document)
                {
                    await Shell.Current.GoToAsync(nameof(DocumentPage));
                }

            }

        }
        catch
        {

        }

    }

    /// <summary>
    /// Shows one local image through the same viewer, as a one-item list starting at index 0.
    /// </summary>
    public static async Task ViewImageOne(string imageSourceLocal)
    {
        try
        {
            AppShellViewModel.SetParameterObject(new List<string>() { imageSourceLocal });
            AppShellViewModel.SetParameterTxt("0");
            await Shell.Current.GoToAsync(nameof(ImagePage));
        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Splits a link of the form "type:key[:extra]" on colons. Example: "3:abc:Reminder" gives
    /// (true, ["3","abc","Reminder"]), while "abc" or an empty link gives (false, null). The first
    /// part selects the link type.
    /// </summary>
    public static (bool, string[]) HasLink(string messageLink)
    {
        if (string.IsNullOrEmpty(messageLink))
        {
            return (false, null);

        }
        string[] linkMessage = messageLink.Split(':');

        // At least a type and a key are required. Only type 3 callers read a third part.
        if (linkMessage == null || linkMessage.Count() < 2)
        {
            return (false, null);

        }
        return (true, linkMessage);

    }

    /// <summary>
    /// Opens the object a message links to. It expects msg.Link to split into at least two parts,
    /// and three for type 3. The action sheet offers link actions only after HasLink succeeded. A
    /// missing target shows a "deleted" notice instead of opening it.
    /// </summary>
    public async Task ProcessLink(Message msg)
    {
        string[] linkMessage = HasLink(msg.Link).Item2;

        // Types "1", "2", "3" and "5" look up a group, meeting, task or GroupDialog2 by key and
        // hand it to the matching list view model's selection action. Type "4" opens a folder and
        // "0" opens a web link. Any other type does nothing.
        switch (linkMessage[0])
        {
            case "5":

                GroupDialog2 groupDialog2 = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetGroupDialog2(linkMessage[1]);

                if (groupDialog2 == null)
                {
                    DialogService.MessageSimple(Title, TypeGroupViewModel.GetGroupDeletedText(linkMessage[1], string.Empty));
                    return;
                }
                await GroupDialog2sViewModel.SelectedItemAction(groupDialog2);

                break;

            case "1":

                Group group = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetGroup(linkMessage[1]);

                if (group == null)
                {
                    DialogService.MessageSimple(Title, TypeGroupViewModel.GetGroupDeletedText(linkMessage[1], string.Empty));
                    return;
                }
                await GroupsViewModel.SelectedItemAction(group);

                break;

            case "2":

                Meeting meeting = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetMeeting(linkMessage[1]);

                if (meeting == null)
                {
                    DialogService.MessageSimple(Title, TypeGroupViewModel.GetGroupDeletedText(linkMessage[1], string.Empty));
                    return;
                }
                await MeetingsViewModel.SelectedItemActionMeeting(meeting);

                break;

            case "3":

                TaskObj taskObj = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetTaskObj(linkMessage[1]);

                if (taskObj == null)
                {
                    // For tasks the third link part goes into the notice text, just as it selects
                    // the link label in GetOptionsMessage.
                    DialogService.MessageSimple(Title, TypeGroupViewModel.GetGroupDeletedText(linkMessage[1], linkMessage[2]));
                    return;
                }
                await TasksViewModel.SelectedItemActionTaskObj(taskObj);

                break;

            case "4":

                // A key of "*" opens the parent's folder list instead of one folder.
                if (linkMessage[1] == "*")
                {
                    _parent?.OpenFolders();
                }

                else
                {
                    Folder folder = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetFolder(linkMessage[1]);

                    if (folder == null)
                    {
                        DialogService.MessageSimple(Title, TypeGroupViewModel.GetGroupDeletedText(linkMessage[1], string.Empty));
                        return;
                    }
                    // The folder page reads the current group set here (type, key, empty extra)
                    // after navigation.
                    AppShellViewModel.SetGroup(linkMessage[0], linkMessage[1], string.Empty);
                    await Shell.Current.GoToAsync(nameof(FolderPubPage));

                }

                break;
            case "0":

                // Type "0" links carry no target key, and the address is taken from the message
                // body.
                await OpenHyperlink(msg.Body, Title);

                break;
        }

    }

    /// <summary>
    /// Extracts a hyperlink from free text and opens it in the browser. Text without a hyperlink
    /// does nothing.
    /// </summary>
    public static async Task OpenHyperlink(string text, string title)
    {
        try
        {
            string hyperlink = FuncUtil.GetHyperlink(text);
            if (!string.IsNullOrEmpty(hyperlink))
            {
                // new Uri throws on a malformed address, and that case ends in the catch below
                // with the link error message.
                await Browser.OpenAsync(new Uri(hyperlink));
            }

        }
        catch (Exception)
        {
            DialogService.MessageSimple(title, AppResources.MessageLinkError);
        }

    }

    /// <summary>
    /// Opens a local file with the platform's default app. A path that does not exist, or a launch
    /// that throws, shows the same error message.
    /// </summary>
    public static async Task OpenDocument(string documentToOpen, string title)
    {
        try
        {
            if (File.Exists(documentToOpen))
            {
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(documentToOpen)
                });
                return;
            }

            DialogService.MessageSimple(title, AppResources.MessageLinkOpenDocumentError);
            return;

        }
        catch (Exception)
        {
            DialogService.MessageSimple(title, AppResources.MessageLinkOpenDocumentError);
        }

    }

    /// <summary>
    /// Shares an existing local file through the platform share sheet. An empty or missing path is
    /// silently ignored.
    /// </summary>
    public static async Task ShareDocument(string documentToShare, string title)
    {
        try
        {
            if (!string.IsNullOrEmpty(documentToShare) && File.Exists(documentToShare))
            {
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = title,
                    File = new ShareFile(documentToShare)
                });
            }

        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Shares text through the platform share sheet. An empty body shows nothing.
    /// </summary>
    public static async Task ShareText(string body, string title)
    {
        try
        {
            if (!string.IsNullOrEmpty(body))
            {
                await Share.RequestAsync(new ShareTextRequest
                {
                    Text = body,
                    Title = title
                });
            }

        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Builds the option labels for _msg in display order: copy, delete, delete-for-all, reply,
    /// private reply, forward, edit, link, view, cancel-alert, share. Each entry is added only when
    /// its conditions hold, and ProcessActionMessage compares against these same strings.
    /// </summary>
    string[] GetOptionsMessage()
    {
        Title = AppResources.MessageTitle;

        var optionsList = new List<string>();

        if (_msg.TypeMessage == MessageEnum.Text)
        {
            optionsList.Add(AppResources.MessageActionCopy);
        }

        optionsList.Add(AppResources.MessageActionDelete);

        // Delete-for-all is offered only to the author and only while the group still exists on
        // the server.
        if (_msg.KeyUserAuthor == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser
            && !_msg.Parent.Group.IsDeletedFromServer)
        {
            optionsList.Add(AppResources.MessageActionDeleteForAll);
        }

        if (_msg.TypeMessage == MessageEnum.Text || _msg.TypeMessage == MessageEnum.Audio || _msg.TypeMessage == MessageEnum.Image
            || _msg.TypeMessage == MessageEnum.Document || _msg.TypeMessage == MessageEnum.Location)
        {
            // Replies need a normal content message that is not an alert, is not from either
            // automatic user, and sits in a group that exists on the server and allows messages.
            if (!_msg.IsAlert && _msg.KeyUserAuthor != DataServiceUserProfile.USER_AUTOMATIC.KeyUser
                && _msg.KeyUserAuthor != DataServiceUserProfile.USER_AUTOMATIC2.KeyUser && !_msg.Parent.Group.IsDeletedFromServer
                && _msg.Parent.Group.IsMessageEnabled)
            {
                optionsList.Add(AppResources.MessageActionReply);
            }
        }

        if (_msg.TypeMessage == MessageEnum.Text || _msg.TypeMessage == MessageEnum.Audio || _msg.TypeMessage == MessageEnum.Image
            || _msg.TypeMessage == MessageEnum.Document || _msg.TypeMessage == MessageEnum.Location)
        {
            // Private reply additionally excludes contact-type groups and messages written by the
            // current user, because it opens a one-to-one dialog with the author.
            if (!_msg.IsAlert && _msg.KeyUserAuthor != DataServiceUserProfile.USER_AUTOMATIC.KeyUser
                && _msg.KeyUserAuthor != DataServiceUserProfile.USER_AUTOMATIC2.KeyUser && _msg.IdTypeGroup != GroupBaseObj.TYPEGROUP_CONTACT
                && _msg.KeyUserAuthor != AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser)
            {
                optionsList.Add(AppResources.MessageActionReplyPrivate);
            }
        }

        if (_msg.TypeMessage == MessageEnum.Text || _msg.TypeMessage == MessageEnum.Audio || _msg.TypeMessage == MessageEnum.Image
            || _msg.TypeMessage == MessageEnum.Document || _msg.TypeMessage == MessageEnum.Location)
        {
            // Forwarding is allowed for content messages while the source group exists on the
            // server and allows messages.
            if (!_msg.Parent.Group.IsDeletedFromServer && _msg.Parent.Group.IsMessageEnabled)
            {
                optionsList.Add(AppResources.MessageActionForward);
            }
        }

        if (_msg.TypeMessage == MessageEnum.Text || _msg.TypeMessage == MessageEnum.Location)
        {
            if (_msg.KeyUserAuthor == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser)
            {
                // Authors can edit text and location messages for one hour. Example: a message
                // sent at 10:30 shows Edit at 11:15 but not at 11:31.
                if (_msg.WhenDateTime >= DateTime.Now.AddHours(-1) && !_msg.Parent.Group.IsDeletedFromServer)
                {
                    optionsList.Add(AppResources.MessageActionEdit);
                }
            }
        }

        (bool, string[]) processLink = HasLink(_msg.Link);

        // A type "0" link gets the generic hyperlink label, while other types get a type-specific
        // label. For type 3 the label also depends on the third link part.
        if (processLink.Item1)
        {
            if (processLink.Item2[0] != "0")
            {
                if (processLink.Item2[0] == "3")
                {
                    optionsList.Add(TypeGroupViewModel.GetMessagaActionLink(processLink.Item2[0], processLink.Item2[2]));
                }

                else
                {
                    optionsList.Add(TypeGroupViewModel.GetMessagaActionLink(processLink.Item2[0], string.Empty));
                }

            }

            else if (processLink.Item2[0] == "0")
            {
                optionsList.Add(AppResources.MessageActionHyperlink);
            }

        }

        if (_msg.TypeMessage == MessageEnum.Image)
        {
            optionsList.Add(AppResources.MessageActionViewImage);
        }

        if (_msg.TypeMessage == MessageEnum.Audio)
        {
            optionsList.Add(AppResources.MessageActionViewAudio);
        }

        if (_msg.TypeMessage == MessageEnum.Document)
        {
            optionsList.Add(AppResources.MessageActionViewDocument);
        }

        if (_msg.TypeMessage == MessageEnum.Location)
        {
            optionsList.Add(AppResources.MessageActionViewLocation);
        }

        // Cancel-alert appears only for alert messages whose VideoSource is "2", in a group still
        // on the server, when the target group (linked or own) exists and has not yet accepted not
        // being alerted.
        if (_msg.IsAlert && _msg.VideoSource == "2" && AppShellViewModel.DatabaseInstance != null
            && !_msg.Parent.Group.IsDeletedFromServer)
        {
            IGroup grp = null;

            if (processLink.Item1)
            {
                grp = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetIGroup(processLink.Item2[0], processLink.Item2[1]);
            }

            else
            {
                grp = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetIGroup(_msg.IdTypeGroup, _msg.KeyGroup);
            }

            if (grp != null)
            {
                if (!grp.AcceptedNotAlert)
                {
                    optionsList.Add(AppResources.MessageCancelAlert);
                }
            }
        }

        // Location messages are the only type without a Share option.
        if (_msg.TypeMessage != MessageEnum.Location)
        {
            optionsList.Add(AppResources.MessageActionShare);
        }

        return optionsList.ToArray();

    }

    /// <summary>
    /// Sets Title for the attachment sheet and returns its five fixed options.
    /// </summary>
    string[] GetOptionsPlus()
    {
        Title = AppResources.MessageAttachmentTitle;

        return new string[] { AppResources.MessageAttachmentImage, AppResources.MessageExploreLibrary, AppResources.MessageAttachmentAudio,
                              AppResources.FolderItemDocument, AppResources.LocationOption};
    }

    /// <summary>
    /// Shows the attachment sheet and starts the chosen capture or picker. The library option only
    /// navigates to its page.
    /// </summary>
    public async Task ProcessAction()
    {
        try
        {
            string[] optionsPlus = GetOptionsPlus();
            string action = await DialogService.MessageActionSheetAsync(Title, optionsPlus);

            if (action == AppResources.MessageAttachmentImage)
            {
                await ImageAttachmentAsync();
            }

            else if (action == AppResources.MessageAttachmentAudio)
            {
                await AudioAttachmentAsync();
            }

            else if (action == AppResources.FolderItemDocument)
            {
                await DocumentAttachmentAsync();
            }

            else if (action == AppResources.LocationOption)
            {
                // A null list, index -1 and read-only false open the map for picking a location to
                // send instead of viewing existing ones.
                await LocationAttachmentAsync(_parent, null, -1, false, string.Empty);
            }

            else if (action == AppResources.MessageExploreLibrary)
            {
                await Shell.Current.GoToAsync(nameof(LibraryPage));
            }


        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Marks _msg as the message being replied to in its conversation.
    /// </summary>
    public void ReplayMessage()
    {
        _msg.Parent.SetReplyMessage(_msg);
    }

    /// <summary>
    /// Starts a private reply to _msg's author, quoting _msg and closing the current page first.
    /// </summary>
    public async Task ReplayMessagePrivate()
    {
        try
        {
            if (_msg != null && _msg.Parent != null)
            {
                await ReplayMessagePrivate(_msg.KeyUserAuthor, _msg.Parent.Title, _msg.AuthorText, _msg, true);

            }
        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Opens or starts a one-to-one dialog with keyUserAuthor. It does nothing for the current
    /// user. When no dialog exists it opens the dialog creation page for the author's profile. An
    /// unaccepted dialog shows a notice. Otherwise it optionally pops one page, stores msg for the
    /// dialog page and opens the dialog.
    /// </summary>
    public static async Task ReplayMessagePrivate(string keyUserAuthor, string title, string nameUser, Message msg, bool closeWindows)
    {
        try
        {
            if (AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser == keyUserAuthor)
            {
                return;
            }

            // Looks up an existing dialog between the current user and the author.
            GroupDialog2 grp = AppShellViewModel.DatabaseInstance.DataServiceGroups.GroupDialog2Exists(AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser, keyUserAuthor);

            if (grp == null)
            {
                try
                {
                    // User profiles are looked up by the author key with a "_1" suffix. Without
                    // such a profile no dialog can be created, and the user is told the contact
                    // does not exist.
                    if (AppShellViewModel.DatabaseInstance.DataServiceUserProfile.GetUserProfile($"{keyUserAuthor}_1") == null)
                    {
                        DialogService.MessageSimple(title, string.Format(AppResources.ContactDoesNotExists, nameUser));
                        return;
                    }

                    // Page state for the creation page is set before navigating: the close count,
                    // group type "5" with no key, and the profile key.
                    AppShellViewModel.SetCountClose(1);
                    AppShellViewModel.SetGroup("5", string.Empty, string.Empty);
                    AppShellViewModel.SetKeyObject($"{keyUserAuthor}_1");
                    await Shell.Current.GoToAsync(nameof(GroupDialog2EditionPage));

                }
                catch (Exception)
                {

                }

                return;
            }

            // An existing dialog that has not been accepted cannot receive messages yet.
            if (!grp.Accepted)
            {
                DialogService.MessageSimple(title, AppResources.GroupDialog2NotExists);
                return;
            }

            // ".." pops one page, so the dialog opens from the page beneath the current one.
            if (closeWindows)
            {
                await Shell.Current.GoToAsync("..");
            }

            if (msg != null)
            {
                // The quoted message is stored only when one is given, leaving any earlier
                // parameter object unchanged when msg is null.
                AppShellViewModel.SetParameterObject(msg);
            }
            await GroupDialog2sViewModel.SelectedItemAction(grp);

        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Switches _msg's conversation into forward-selection mode, where ProcessActionMessage toggles
    /// checks instead of showing the menu.
    /// </summary>
    public void ForwardMessage()
    {
        _msg.Parent.SetForwardVisible();
    }

    /// <summary>
    /// Copies the body to the clipboard without the forwarded prefix. Example: if the prefix were
    /// "Fwd: " (5 characters), "Fwd: hello" would copy "hello".
    /// </summary>
    public async Task CopyMessageAsync()
    {
        string text = string.Empty;

        int lenPrefix = AppResources.MessageFrowarded.Length;
        // A body no longer than the prefix is copied whole, so a body equal to the prefix is kept
        // and Substring never runs out of range.
        if (_msg.Body.Length > lenPrefix && _msg.Body.Substring(0, lenPrefix) == AppResources.MessageFrowarded)
        {
            text = _msg.Body.Substring(lenPrefix);
        }

        else
        {
            text = _msg.Body;
        }

        await Clipboard.SetTextAsync(text);
    }

    /// <summary>
    /// Takes a photo and sends it as an image message. A cancelled capture returns an empty path
    /// and sends nothing.
    /// </summary>
    public async Task ImageAttachmentAsync()
    {
        try
        {
            string tempFile = await MediaService.TakePhotoAsync();

            if (!string.IsNullOrEmpty(tempFile))
            {
                await _parent.SendImageAsync(tempFile, MessageEnum.Image, string.Empty,
                    string.Empty, true, true);

            }

        }
        catch (Exception)
        {
            DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "104"));
        }
    }

    /// <summary>
    /// Picks a document and sends it, with its file name passed alongside the temporary path.
    /// </summary>
    public async Task DocumentAttachmentAsync()
    {
        try
        {
            string tempFile = await MediaService.TakeDocumentAsync();

            if (!string.IsNullOrEmpty(tempFile))
            {
                await _parent.SendImageAsync(tempFile, MessageEnum.Document, Path.GetFileName(tempFile),
                    string.Empty, true, true);

            }

        }
        catch (Exception)
        {
            DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "104"));
        }
    }

    /// <summary>
    /// Recording happens on its own page, which receives the parent conversation as its parameter
    /// object.
    /// </summary>
    public async Task AudioAttachmentAsync()
    {
        AppShellViewModel.SetParameterObject(_parent);
        await Shell.Current.GoToAsync(nameof(RecordAudioPage));
    }

    /// <summary>
    /// Subfolder under each group's image directory that holds message attachments.
    /// </summary>
    const string IMAGES_MESSAGES = "Messages";

    /// <summary>
    /// Read on each access from GroupNewViewModel, and shared with that class's storage use.
    /// </summary>
    static string STORAGE_CONNECTION_STRING => GroupNewViewModel.CONNECTION_STRING;

    /// <summary>
    /// Blob container that stores message attachment files.
    /// </summary>
    const string STORAGE_CONTAINER = "meetingsmessages";

    /// <summary>
    /// Hands the map page its inputs through AppShellViewModel (connection target, location list,
    /// start index as text, read-only flag, location key) and then navigates to it.
    /// </summary>
    public static async Task LocationAttachmentAsync(ILocationConnect parent, List<string> listLocation, int indLocationNow, bool isReadOnly,
        string keyLocation)
    {
        try
        {
            AppShellViewModel.SetParameterObject(parent);
            AppShellViewModel.SetParameterObject2(listLocation);
            AppShellViewModel.SetParameterTxt(indLocationNow.ToString());
            AppShellViewModel.SetParameterBool(isReadOnly);
            AppShellViewModel.SetParameterTxt2(keyLocation);
            await Shell.Current.GoToAsync(nameof(MapPage));

        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Returns DirectoryImages()/keyGroup/Messages and creates each level on the way, so callers
    /// always get an existing folder.
    /// </summary>
    public static string DirectoryImagesMessagesGroup(string keyGroup)
    {
        string directoryImages = Path.Combine(GroupNewViewModel.DirectoryImages(), keyGroup);
        AppShellRoutes.CreateDirectory(directoryImages);
        string directoryImagesMessages = Path.Combine(directoryImages, IMAGES_MESSAGES);
        AppShellRoutes.CreateDirectory(directoryImagesMessages);
        return directoryImagesMessages;
    }

    /// <summary>
    /// Copies an attachment into the group's message folder as keyMessages plus the lowercased
    /// extension and returns the stored file name. Non-GIF images are re-encoded as
    /// keyMessages.jpg. Example: "/tmp/a.PNG" with key "m1" is stored as "m1.jpg", while a GIF or a
    /// document "r.PDF" is copied as "m1.gif" or "m1.pdf". The flag is true on every return path.
    /// </summary>
    public static async Task<(string, bool)> CopyImageMessages(string pathOrigin, string keyMessages, string keyGroup, MessageEnum typeMessage)
    {
        string nameFile = string.Empty;

        string ext = Path.GetExtension(pathOrigin).ToLower();
        string fileCopy = Path.Combine(DirectoryImagesMessagesGroup(keyGroup), keyMessages + ext);

        // GIFs skip compression and are copied unchanged in the else branch.
        if (typeMessage == MessageEnum.Image && ext != ".gif")
        {
            string fileCopyJpg = Path.ChangeExtension(fileCopy, ".jpg");
            string fileCopyGif = Path.ChangeExtension(fileCopy, ext);

            // When the source already is the target JPEG, nothing is copied, and the source is
            // kept because ControlImageOrigin is not reached.
            if (fileCopyJpg == pathOrigin)
            {
                return (Path.GetFileName(fileCopyJpg), true);
            }

            // An existing target is removed first so the save writes a fresh file.
            if (File.Exists(fileCopyJpg))
            {
                File.Delete(fileCopyJpg);
            }

            nameFile = await MediaService.SaveCompressedImageAsync(pathOrigin, fileCopyJpg, fileCopyGif);
        }

        else
        {
            // File.Copy without overwrite throws when the destination exists, so the old copy is
            // deleted first.
            if (File.Exists(fileCopy))
            {
                File.Delete(fileCopy);
            }

            File.Copy(pathOrigin, fileCopy);
            nameFile = Path.GetFileName(fileCopy);

        }

        // Runs after the copy so the source is removed only once it has been stored.
        ControlImageOrigin(pathOrigin);

        return (nameFile, true);
    }

    /// <summary>
    /// On iOS only, deletes the source file when its name equals one fixed name or starts with one
    /// of two fixed prefixes. Every other file is left in place.
    /// </summary>
    public static void ControlImageOrigin(string pathOrigin)
    {
        if (Device.RuntimePlatform == Device.iOS && !string.IsNullOrEmpty(pathOrigin))
        {
            string nameFile = Path.GetFileName(pathOrigin);
            if (string.IsNullOrEmpty(nameFile))
            {
                return;
            }

            // The length checks require a name longer than the prefix before Substring runs, so a
            // name that is exactly the prefix is not deleted.
            bool delFile = false;
            if (nameFile == "PelicanTextFile.txt")
            {
                delFile = true;
            }

            else if (nameFile.Length > 19 && nameFile.Substring(0, 19) == "PelicanDocumentX476")
            {
                delFile = true;
            }

            else if (nameFile.Length > 16 && nameFile.Substring(0, 16) == "PelicanImageX476")
            {
                delFile = true;
            }

            if (delFile)
            {
                File.Delete(pathOrigin);
            }

        }

    }

    /// <summary>
    /// Uploads a stored attachment to the blob container under its file name. It returns quietly
    /// when the group key resolves outside the image directory, when the file name resolves outside
    /// the group folder, or when the file does not exist.
    /// </summary>
    public static async Task UploadImageAsync(string nameFile, string keyGroup)
    {
        Azure.Storage.Blobs.BlobContainerClient container = new(STORAGE_CONNECTION_STRING, STORAGE_CONTAINER);

        string baseDirectory = GroupNewViewModel.DirectoryImages();
        // Checked before DirectoryImagesMessagesGroup runs, because that call creates directories
        // for the key.
        if (!IsPathInside(baseDirectory, Path.Combine(baseDirectory, keyGroup)))
        {
            return;
        }

        string directoryGroup = DirectoryImagesMessagesGroup(keyGroup);
        string fileOrigin = Path.Combine(directoryGroup, nameFile);
        if (IsPathInside(directoryGroup, fileOrigin) && File.Exists(fileOrigin))
        {
            using var file = File.OpenRead(fileOrigin);
            file.Position = 0;

            // UploadBlobAsync fails when the blob already exists, so any previous blob with that
            // name is deleted first.
            await container.DeleteBlobIfExistsAsync(nameFile);
            await container.UploadBlobAsync(nameFile, file);

        }

    }

    /// <summary>
    /// Downloads an attachment blob into the group's message folder, replacing any local copy. An
    /// empty name or a path outside the allowed folders returns quietly, and errors are swallowed.
    /// </summary>
    public static async Task DownloadImageAsync(string nameFile, string keyGroup)
    {
        try
        {
            if (string.IsNullOrEmpty(nameFile))
            {
                return;
            }

            string baseDirectory = GroupNewViewModel.DirectoryImages();
            // The key is checked before the group folder is created for it.
            if (!IsPathInside(baseDirectory, Path.Combine(baseDirectory, keyGroup)))
            {
                return;
            }

            string directoryGroup = DirectoryImagesMessagesGroup(keyGroup);
            string directory = Path.Combine(directoryGroup, nameFile);

            // Rejects names such as "../x" that would resolve outside the group folder.
            if (!IsPathInside(directoryGroup, directory))
            {
                return;
            }

            // An existing local copy is removed so the download writes a fresh file.
            if (File.Exists(directory))
            {
                File.Delete(directory);
            }

            Azure.Storage.Blobs.BlobContainerClient container = new(STORAGE_CONNECTION_STRING, STORAGE_CONTAINER);
            await container.GetBlobClient(nameFile).DownloadToAsync(directory);
        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Normalizes both paths, trims trailing separators and accepts the base itself or anything
    /// below it. Example: base "/a/b" accepts "/a/b" and "/a/b/c" but rejects "/a/bc", because the
    /// prefix must end with a separator. An empty base means the current directory. The comparison
    /// is case-sensitive.
    /// </summary>
    static bool IsPathInside(string baseDirectory, string path)
    {
        string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string fullPath = Path.GetFullPath(path)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return fullPath == fullBase
            || fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds the local path of a stored attachment. Calling it also creates the group's message
    /// folder if missing.
    /// </summary>
    public static string GetPathImage(string nameFile, string keyGroup)
    {
        return Path.Combine(DirectoryImagesMessagesGroup(keyGroup), nameFile);
    }

}
