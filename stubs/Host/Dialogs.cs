// Stands in for the phone's dialog boxes: Xamarin.Forms sends DisplayAlert, DisplayActionSheet and
// DisplayPromptAsync to the platform through MessagingCenter; they are recorded and answered here.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZaltaZo.Host
{
    /// <summary>
    /// Records every alert, action sheet and prompt the app shows and answers it: an alert with one
    /// button closes by itself; the others take the next queued answer, or wait for one.
    /// </summary>
    public sealed class Dialogs
    {
        private readonly MainLoop _loop;
        private readonly object _lock = new object();
        private readonly Queue<string> _answers = new Queue<string>();
        private readonly Queue<Action<string>> _open = new Queue<Action<string>>();
        private readonly List<string> _shown = new List<string>();
        private int _taken;

        /// <summary>
        /// Listens for the three dialog signals of Xamarin.Forms pages.
        /// </summary>
        public Dialogs(MainLoop loop)
        {
            _loop = loop;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
            {
                string line = $"alert: {a.Title} | {a.Message}";
                if (a.Accept == null)
                {
                    Note($"{line} [{a.Cancel}]");
                    a.SetResult(false);
                    return;
                }

                Ask($"{line} [1 {a.Accept} / 2 {a.Cancel}]", answer =>
                {
                    bool yes = answer == "1" || string.Equals(answer, a.Accept, StringComparison.OrdinalIgnoreCase);
                    a.SetResult(yes);
                    return yes ? a.Accept : a.Cancel;
                });
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
            {
                var options = a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(o => o != null).ToList();
                Ask($"action sheet: {a.Title} [{string.Join(" / ", options.Select((o, i) => $"{i + 1} {o}"))}]", answer =>
                {
                    string choice = int.TryParse(answer, out int n) && n >= 1 && n <= options.Count
                        ? options[n - 1]
                        : options.FirstOrDefault(o => string.Equals(o, answer, StringComparison.OrdinalIgnoreCase));
                    a.SetResult(choice);
                    return choice ?? "(dismissed)";
                });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
            {
                Ask($"prompt: {a.Title} | {a.Message} [{a.Placeholder}] initial '{a.InitialValue}' [{a.Accept} / {a.Cancel}]", answer =>
                {
                    string text = string.Equals(answer, a.Cancel, StringComparison.OrdinalIgnoreCase) ? null : answer;
                    a.SetResult(text);
                    return text ?? "(cancelled)";
                });
            });
        }

        /// <summary>
        /// Raised after each line noted.
        /// </summary>
        public event Action Noted;

        /// <summary>
        /// Every dialog shown and every answer given, in order.
        /// </summary>
        public IReadOnlyList<string> Shown
        {
            get
            {
                lock (_lock)
                {
                    return _shown.ToList();
                }
            }
        }

        /// <summary>
        /// Number of dialogs waiting for an answer.
        /// </summary>
        public int Waiting
        {
            get
            {
                lock (_lock)
                {
                    return _open.Count;
                }
            }
        }

        /// <summary>
        /// Answers the oldest dialog that waits, or else keeps the answer for the next one. For
        /// an alert give the button's text or number, for an action sheet the option's text or
        /// number, for a prompt the text entered (the cancel button's text cancels).
        /// </summary>
        public void Answer(string text)
        {
            Action<string> open = null;
            lock (_lock)
            {
                if (_open.Count > 0)
                {
                    open = _open.Dequeue();
                }
                else
                {
                    _answers.Enqueue(text);
                }
            }

            if (open != null)
            {
                _loop.Post(() => open(text));
            }
        }

        /// <summary>
        /// Returns the lines recorded since the last call.
        /// </summary>
        public List<string> TakeNew()
        {
            lock (_lock)
            {
                var lines = _shown.Skip(_taken).ToList();
                _taken = _shown.Count;
                return lines;
            }
        }

        /// <summary>
        /// Records a line of what the phone showed or did.
        /// </summary>
        public void Note(string line)
        {
            lock (_lock)
            {
                _shown.Add(line);
            }

            Noted?.Invoke();
        }

        private void Ask(string line, Func<string, string> answer)
        {
            Note(line);
            string queued = null;
            lock (_lock)
            {
                if (_answers.Count > 0)
                {
                    queued = _answers.Dequeue();
                }
                else
                {
                    _open.Enqueue(text => Note("  answered: " + answer(text)));
                }
            }

            if (queued != null)
            {
                Note("  answered: " + answer(queued));
            }
        }
    }
}
