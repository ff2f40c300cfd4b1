// Stands in for the phone's screen: one text command a line instead of taps, and after each one
// the route, the page, its texts and the dialogs shown.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo.Host
{
    /// <summary>
    /// Runs the driver's commands against the page on screen and prints what the phone shows.
    /// </summary>
    public sealed class Driver
    {
        /// <summary>
        /// The commands, as printed by help.
        /// </summary>
        public const string Help =
            "commands: list [path] | set <path> <value> | run <path> [parameter] | tool <n> | go <route> | back | "
            + "tap <x:Name or text> | sleep | resume | pick <file> | answer <text> | quit   (an empty line just shows the screen; "
            + "a path names a property of the page's binding context, e.g. Inbox.Groups[0], and may stand for a value)";

        private readonly TextWriter _out;
        private string _lastTexts;
        private int _changed;

        /// <summary>
        /// Prints to this writer.
        /// </summary>
        public Driver(TextWriter output)
        {
            _out = output;
        }

        /// <summary>
        /// Shows the screen, then runs the commands read until quit or the end of the input. When
        /// the app navigates or shows a dialog by itself between commands, shows the screen again.
        /// </summary>
        public void Run(TextReader input, bool echo)
        {
            var lines = new BlockingCollection<string>();
            Phone.Changed += () => Interlocked.Exchange(ref _changed, 1);
            new Thread(() =>
            {
                string read;
                while ((read = input.ReadLine()) != null)
                {
                    lines.Add(read);
                }

                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            Print();
            while (!lines.IsCompleted)
            {
                if (lines.TryTake(out var line, 200))
                {
                    if (echo)
                    {
                        _out.WriteLine("> " + line);
                    }

                    if (!Step(line))
                    {
                        return;
                    }

                    if (echo)
                    {
                        // Tells a program that feeds the commands that this one is done.
                        _out.WriteLine("ready");
                    }
                }
                else if (Interlocked.Exchange(ref _changed, 0) == 1)
                {
                    Phone.WaitIdle();
                    Print();
                }
                else
                {
                    // A navigation the app finished by itself after a command shows its page.
                    Phone.Loop.Invoke(Phone.ShowContent);
                }
            }

            // At the end of the input, show what the app still does by itself within a second.
            do
            {
                Phone.WaitIdle();
                Thread.Sleep(1000);
            }
            while (Interlocked.Exchange(ref _changed, 0) == 1 && Print());
        }

        /// <summary>
        /// Runs one command line, waits until the app is idle and prints the screen; false on quit.
        /// </summary>
        public bool Step(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "quit":
                        return false;
                    case "":
                        break;
                    case "list":
                        Phone.Loop.Invoke(() => List(rest));
                        break;
                    case "set":
                        Phone.Loop.Invoke(() => Set(rest));
                        break;
                    case "run":
                        Phone.Loop.Invoke(() => Run(rest));
                        break;
                    case "tap":
                        Phone.Loop.Invoke(() => Tap(rest));
                        break;
                    case "tool":
                        Phone.Loop.Invoke(() => Tool(int.Parse(rest, CultureInfo.InvariantCulture)));
                        break;
                    case "go":
                        Phone.Loop.Post(async () =>
                        {
                            try
                            {
                                await Shell.Current.GoToAsync(rest);
                            }
                            catch (Exception ex)
                            {
                                Phone.Dialogs.Note($"error: {ex.GetType().Name}: {ex.Message}");
                            }
                        });
                        break;
                    case "back":
                        // When nothing on the page handles the back press, SendBackButtonPressed
                        // gives false; on an Android phone the activity would then close and leave
                        // the app, but here the app keeps running and only a line is printed.
                        if (!Phone.Loop.Invoke(() => Phone.App.MainPage.SendBackButtonPressed()))
                        {
                            _out.WriteLine("back at the first page: the phone leaves the app");
                        }

                        break;
                    case "sleep":
                        Phone.Sleep();
                        break;
                    case "resume":
                        Phone.Resume();
                        break;
                    case "pick":
                        Environment.SetEnvironmentVariable("ZALTAZO_PICK_FILE", Path.GetFullPath(rest));
                        _out.WriteLine("the next file or photo picked is " + Path.GetFullPath(rest));
                        break;
                    case "answer":
                        Phone.Dialogs.Answer(rest);
                        break;
                    default:
                        _out.WriteLine(Help);
                        break;
                }
            }
            catch (Exception ex)
            {
                _out.WriteLine($"error: {ex.GetType().Name}: {ex.Message}");
            }

            Phone.WaitIdle();
            Print();
            return true;
        }

        /// <summary>
        /// Prints the route, the page type and title, the page's texts when they changed, the
        /// dialogs shown since the last print and a dialog that waits for an answer; returns true.
        /// </summary>
        public bool Print()
        {
            Interlocked.Exchange(ref _changed, 0);
            var (route, page, texts) = Phone.Loop.Invoke(() =>
            {
                // The route and the page are read together: a navigation that has begun shows its page.
                Phone.ShowContent();
                var current = Phone.CurrentPage;
                var found = new List<string>();
                if (current != null)
                {
                    Collect(current, found);
                }

                return (Phone.Route, current, string.Join(Environment.NewLine, found));
            });
            _out.WriteLine($"route: {route}");
            _out.WriteLine(page == null ? "page: (none)" : $"page: {page.GetType().FullName} \"{page.Title}\"");
            if (texts != _lastTexts)
            {
                _out.WriteLine(texts);
                _lastTexts = texts;
            }

            foreach (var shown in Phone.Dialogs.TakeNew())
            {
                _out.WriteLine(shown);
            }

            if (Phone.Dialogs.Waiting > 0)
            {
                _out.WriteLine("(a dialog waits: answer <text>)");
            }

            return true;
        }

        private static void Collect(Element element, List<string> found)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case Label label:
                    Add(found, "label", label.FormattedText?.ToString() ?? label.Text);
                    break;
                case Button button:
                    Add(found, "button", button.Text);
                    break;
                case InputView input:
                    found.Add($"  {input.GetType().Name.ToLowerInvariant()} [{input.Placeholder}]: {input.Text}");
                    break;
                case ItemsView items:
                    Add(found, "list", $"{items.ItemsSource?.Cast<object>().Count() ?? 0} items");
                    break;
                case ListView list:
                    Add(found, "list", $"{list.ItemsSource?.Cast<object>().Count() ?? 0} items");
                    break;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Collect(child, found);
            }
        }

        private static void Add(List<string> found, string kind, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                found.Add($"  {kind}: {text.Replace(Environment.NewLine, " ").Replace("\n", " ")}");
            }
        }

        private object Context()
        {
            return Phone.CurrentPage?.BindingContext ?? throw new InvalidOperationException("the page has no binding context");
        }

        private static IEnumerable<PropertyInfo> Properties(object context)
        {
            return context.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.Name);
        }

        /// <summary>
        /// Follows a path such as Inbox.Groups[0] from the page's binding context: the object that
        /// holds the last property, and that property.
        /// </summary>
        private (object Owner, PropertyInfo Property) Member(string path, Func<PropertyInfo, bool> fits)
        {
            object owner = Context();
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                owner = Follow(owner, parts[i]) ?? throw new InvalidOperationException($"{parts[i]} is null");
            }

            string last = parts[parts.Length - 1];
            return (owner, Properties(owner).FirstOrDefault(p => string.Equals(p.Name, last, StringComparison.OrdinalIgnoreCase) && fits(p))
                ?? throw new InvalidOperationException($"no property {last} here"));
        }

        /// <summary>
        /// The value at a path, or the text itself when it names no property.
        /// </summary>
        private object Value(string text)
        {
            try
            {
                object value = Context();
                foreach (string part in text.Split('.'))
                {
                    value = Follow(value, part);
                }

                return value;
            }
            catch (Exception)
            {
                return text;
            }
        }

        private static object Follow(object owner, string part)
        {
            int bracket = part.IndexOf('[');
            string name = bracket < 0 ? part : part.Substring(0, bracket);
            var property = Properties(owner).FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"no property {name}");
            object value = property.GetValue(owner);
            if (bracket >= 0)
            {
                int index = int.Parse(part.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
                value = ((IEnumerable)value).Cast<object>().ElementAt(index);
            }

            return value;
        }

        private void List(string path)
        {
            var context = path == string.Empty ? Context() : Value(path);
            _out.WriteLine($"binding context: {context.GetType().FullName}");
            var commands = new List<string>();
            foreach (var property in Properties(context))
            {
                if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                {
                    commands.Add(property.Name);
                    continue;
                }

                string value;
                try
                {
                    value = Show(property.GetValue(context));
                }
                catch (Exception ex)
                {
                    value = $"({ex.GetBaseException().GetType().Name})";
                }

                _out.WriteLine($"  {property.Name} ({property.PropertyType.Name}{(property.SetMethod?.IsPublic == true ? ", settable" : string.Empty)}) = {value}");
            }

            _out.WriteLine("commands: " + string.Join(" ", commands));
            if (path == string.Empty)
            {
                _out.WriteLine("toolbar: " + string.Join(" ", Phone.CurrentPage.ToolbarItems.Select((t, i) => $"{i}:{t.Text ?? (t.IconImageSource as FontImageSource)?.Glyph}")));
            }
        }

        /// <summary>
        /// Taps the page's toolbar item at the index, as its icon would.
        /// </summary>
        private void Tool(int index)
        {
            var item = Phone.CurrentPage.ToolbarItems[index];
            if (!item.IsEnabled)
            {
                _out.WriteLine("the toolbar item can't run now");
                return;
            }

            ((IMenuItemController)item).Activate();
        }

        private static string Show(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case string text:
                    text = text.Replace("\r", string.Empty).Replace("\n", " ");
                    return "\"" + (text.Length > 300 ? text.Substring(0, 300) + "…" : text) + "\"";
                case IEnumerable items:
                    return $"[{items.Cast<object>().Count()} items]";
                default:
                    string shown = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return shown.Length > 80 ? shown.Substring(0, 80) + "…" : shown;
            }
        }

        private void Set(string rest)
        {
            int space = rest.IndexOf(' ');
            string name = space < 0 ? rest : rest.Substring(0, space);
            string text = space < 0 ? string.Empty : rest.Substring(space + 1);
            var (context, property) = Member(name, p => p.SetMethod?.IsPublic == true);
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object found = text.Contains('.') || text.Contains('[') ? Value(text) : text;
            object value = type.IsInstanceOfType(found) && !(found is string) ? found
                : type == typeof(string) ? text
                : type.IsEnum ? Enum.Parse(type, text, true)
                : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            property.SetValue(context, value);
            _out.WriteLine($"{property.Name} = {Show(property.GetValue(context))}");
        }

        /// <summary>
        /// Taps the page's view of that x:Name, or else the shown label or button of that text: a
        /// button is clicked, another view's tap gestures fire.
        /// </summary>
        private static void Tap(string name)
        {
            // FindByName looks the x:Name up in the page's name scope without checking IsVisible,
            // so a view found by name is tapped even when it is hidden, which a finger on a phone
            // could not do; only the search by text in Find skips views that are not visible.
            var element = Phone.CurrentPage.FindByName(name) as View ?? Find(Phone.CurrentPage, name) ?? throw new InvalidOperationException($"no view {name}");
            if (element is Button button)
            {
                ((IButtonController)button).SendClicked();
            }

            foreach (var tap in element.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                tap.SendTapped(element);
            }
        }

        private static View Find(Element element, string text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return null;
            }

            if ((element as Label)?.Text == text || (element as Button)?.Text == text)
            {
                return (View)element;
            }

            return ((IElementController)element).LogicalChildren.Select(child => Find(child, text)).FirstOrDefault(found => found != null);
        }

        private void Run(string rest)
        {
            int space = rest.IndexOf(' ');
            string name = space < 0 ? rest : rest.Substring(0, space);
            object parameter = space < 0 ? null : Value(rest.Substring(space + 1));
            var (context, property) = Member(name, p => typeof(ICommand).IsAssignableFrom(p.PropertyType));
            var command = (ICommand)property.GetValue(context);
            // A Command<T> gets its parameter as a T, as the control that runs it would give it.
            var typed = command?.GetType().IsGenericType == true ? command.GetType().GetGenericArguments()[0] : typeof(object);
            if (parameter is string text && typed != typeof(string) && typed != typeof(object))
            {
                parameter = TypeDescriptor.GetConverter(typed).ConvertFromInvariantString(text);
            }

            if (command == null || !command.CanExecute(parameter))
            {
                _out.WriteLine($"{property.Name} can't run now (its button is disabled)");
                return;
            }

            command.Execute(parameter);
        }
    }
}
