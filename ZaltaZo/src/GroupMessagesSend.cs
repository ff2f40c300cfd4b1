/*
 * Shows a prompt page through Shell navigation, waits for the reply sent back through
 * MessagingCenter, and turns the entered text into either a plain string or a queued text-message
 * POST for a group. SetPrompt passes the prompt parameters, subscribes for the answer, navigates,
 * and then checks every 500 ms until PromptAnswer clears the waiting flag and stores the reply in
 * _data. Both public methods read that shared _data after SetPrompt returns.
 */
using System;
using Xamarin.Forms;
using ZaltaZo.Resx;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZaltaZo
{
    public class GroupMessagesSend
    {
        /// <summary>
        /// Set to true by SetPrompt and cleared only by PromptAnswer, which is what ends
        /// SetPrompt's polling loop.
        /// </summary>
        private bool _waitingAnswer;
        private (string IsCancel, string Value) _data;

        private void PromptAnswer(PromptViewModel vm, (string IsCancel, string Value) data)
        {
            // Unsubscribing on the first reply means later messages on this key do not overwrite
            // _data.
            MessagingCenter.Unsubscribe<PromptViewModel, (string IsCancel, string Value)>(
               this, "PROMPT_SEND_ANSWER");
            _data = data;
            _waitingAnswer = false;
        }

        private async Task SetPrompt(string title)
        {
            AppShellViewModel.SetParameterObject(new PromptParams() { TitleEditor = title, 
                ButtonAccept = AppResources.ButtonSend, ButtonCancel= AppResources.ButtonCancel });
            MessagingCenter.Subscribe<PromptViewModel, (string IsCancel, string Value)>(
                this, "PROMPT_SEND_ANSWER", PromptAnswer);
            // Set before GoToAsync, so a reply that arrives during navigation still ends the wait
            // instead of being undone by a later assignment.
            _waitingAnswer = true;
            await Shell.Current.GoToAsync("PromptPage");
            while (_waitingAnswer)
            {
                await Task.Delay(500);
            }
        }

        public async Task<(bool answer, OperationToSend op)> SendMessagePrompt(IDataService ds, IGroup group, 
            string title, bool hasFollow)
        {
            await SetPrompt(title);
            // "1" marks a cancel; any other value counts as an accepted answer.
            if (_data.IsCancel == "1")
            {
                return (false, null);
            }
            // Accepted but empty text returns true with no operation, so callers can tell it apart
            // from a cancel.
            if (String.IsNullOrEmpty(_data.Value))
            {
                return (true, null);
            }
            Message msg = new Message()
            {
                Body = _data.Value,
                KeyUserAuthor = ds.CurrentUser.KeyUser,
                IsRead = false,
                WhenDateTime = DateTime.Now,
                State = 0,
                TypeMessage = MessageEnum.Text,
                IdTypeGroup = group.IdTypeGroup,
                AuthorText = ds.CurrentUserProfile.Description,
                KeyMembers = group.KeyMembers
            };
            msg.SetKey(group.KeyGroup, ds);
            // hasFollow picks the server entry key; otherwise the key stays empty.
            if (hasFollow)
            {
                msg.KeyEntryServer = GroupNewViewModel.KEYENTRYSERVER;
            }
            else
            {
                msg.KeyEntryServer = String.Empty;
            }
            OperationToSend op = new OperationToSend()
            {
                JsonOperation = JsonConvert.SerializeObject(msg),
                ObjectName = "Messages",
                TypeOperation = "POST",
                KeyMembers = group.KeyMembers,
                KeyObject = msg.Key,
                IdTypeGroup = group.IdTypeGroup
            };
            op.SetKey(msg.KeyGroup, ds);
            // Folder groups get "2" as an extra send parameter.
            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
            {
                op.ParametersToSend = "2";
            }
            return (true, op);
        }

        public async Task<(bool answer, string value)> GetMessage(string title)
        {
            await SetPrompt(title);
            if (_data.IsCancel == "1")
            {
                return (false, null);
            }
            // Empty text is returned as is, unlike in SendMessagePrompt.
            return (true, _data.Value);
        }
    }
}
