/*
 * Wraps the Shell alert, action sheet and prompt dialogs and fills in the app's localized button
 * texts. Each method checks Shell.Current first. With no Shell it shows nothing and returns false
 * or an empty string, and MessageSimple's task completes once its queued call has run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public static class DialogService
    {
        /// <summary>
        /// Queues the alert on the main thread and returns at once; the task completes when the alert
        /// closes. Nothing is shown without a Shell, and display errors are ignored.
        /// </summary>
        public static Task MessageSimple(string title, string messsage)
        {
            var closed = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (Shell.Current != null)
                        await Shell.Current.DisplayAlert(title, messsage, Resx.AppResources.ButtonAccept);
                }
                catch (Exception) { } //maybe some message is shown, ignore
                // Runs after the try block in every path, so the returned task completes even when
                // the alert throws or no Shell exists.
                closed.TrySetResult(true);
            });
            return closed.Task;
        }

        /// <summary>
        /// Returns true when the user picks Yes, and false for No or when no Shell exists.
        /// </summary>
        public static async Task<bool> MessageQuestionYesNo(string title, string question)
        {
            if (Shell.Current != null)
                return await Shell.Current.DisplayAlert(title, question, Resx.AppResources.ButtonYes, Resx.AppResources.ButtonNo);
            else
                return false;
        }

        /// <summary>
        /// True means the user chose the don't-save button; false means Cancel or no Shell.
        /// </summary>
        public static async Task<bool> MessageDontSaveCancel(string title, string question)
        {
            if (Shell.Current != null)
                return await Shell.Current.DisplayAlert(title, question, Resx.AppResources.ButtonDontSave, Resx.AppResources.ButtonCancel);
            else
                return false;
        }

        /// <summary>
        /// Cancel is added as an ordinary button rather than passed as the cancel argument, and
        /// choosing it becomes an empty string. For options {"A","B"} the sheet shows A, B and
        /// Cancel, and picking Cancel returns "".
        /// </summary>
        public static async Task<string> MessageActionSheetAsync(string title, string[] options)
        {
            string rsp = string.Empty;
            if (Shell.Current != null)
            {
                // Copies the options, so adding the button leaves the caller's array unchanged.
                List<string> optionsList = new List<string>(options);
                optionsList.Add(Resx.AppResources.ButtonCancel);
                rsp = await Shell.Current.DisplayActionSheet(title, null, null, optionsList.ToArray());
                if (rsp == Resx.AppResources.ButtonCancel)
                    rsp = string.Empty;
            }
            return rsp;
        }

        /// <summary>
        /// Passes maxLenght, keyboard and the initial value straight to the Shell prompt; with no
        /// Shell it returns an empty string.
        /// </summary>
        public static async Task<string> MessagePromptAsync(string title, string messsage, string placeholder, int maxLenght, Keyboard keyboard, string initalValue)
        {
            if (Shell.Current != null)
                return await Shell.Current.DisplayPromptAsync(title, messsage, Resx.AppResources.ButtonAccept, Resx.AppResources.ButtonCancel, placeholder, maxLenght, keyboard, initalValue);
            else
                return string.Empty;
        }
    }
}
