using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// One phone: the host program started on its own data folder, driven through its text driver
    /// as a user taps, with everything it printed kept for the asserts.
    /// </summary>
    public sealed class PhoneProcess : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();
        private readonly object _lock = new object();
        private int _mark;

        /// <summary>
        /// The phone's data folder.
        /// </summary>
        public string DataDir { get; }

        /// <summary>
        /// The e-mail of the user signed up on this phone, if any.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// The user name and password of the user signed up on this phone, if any.
        /// </summary>
        public (string Identifier, string Password) Account { get; set; }

        private PhoneProcess(string dataDir, string server)
        {
            Backend.Ensure();
            DataDir = dataDir;
            // The host runs from its own build folder, with its own dependencies (this folder has the
            // server's, which differ).
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string host = Path.Combine(bin.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "Host", "bin", bin.Parent.Name, bin.Name, "Host.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{host}\" --data-dir \"{dataDir}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            if (server != null)
            {
                start.Environment["ZALTAZO_URL"] = server;
                start.Environment["ZALTAZO_SIGNALR_HOST"] = new Uri(server).Authority;
            }

            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) => Append(e.Data);
            _process.ErrorDataReceived += (sender, e) => Append(e.Data);
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            WaitFor("route: ");
        }

        /// <summary>
        /// Starts a phone on a new, empty data folder (pointed at another server's address when given).
        /// </summary>
        public static PhoneProcess Fresh(string name, string server = null)
        {
            return new PhoneProcess(Path.Combine(Path.GetTempPath(), "zaltazo-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8)), server);
        }

        /// <summary>
        /// Starts the phone again on a data folder used before (the app was closed and reopened).
        /// </summary>
        public static PhoneProcess Reopen(string dataDir, string server = null)
        {
            return new PhoneProcess(dataDir, server);
        }

        /// <summary>
        /// All the phone printed so far.
        /// </summary>
        public string Output
        {
            get
            {
                lock (_lock)
                {
                    return _output.ToString();
                }
            }
        }

        /// <summary>
        /// What the phone printed since the last command was given.
        /// </summary>
        public string Recent
        {
            get
            {
                lock (_lock)
                {
                    return _output.ToString(_mark, _output.Length - _mark);
                }
            }
        }

        /// <summary>
        /// The route the phone printed last.
        /// </summary>
        public string Route
        {
            get
            {
                string all = Output;
                int at = all.LastIndexOf("route: ", StringComparison.Ordinal);
                return at < 0 ? string.Empty : all.Substring(at + 7, all.IndexOf('\n', at) - at - 7).Trim();
            }
        }

        /// <summary>
        /// Gives one driver command and waits until the phone has done it; returns what it printed.
        /// </summary>
        public string Do(string command)
        {
            lock (_lock)
            {
                _mark = _output.Length;
            }

            _process.StandardInput.WriteLine(command);
            string printed = WaitFor("\nready");
            Assert.False(printed.Contains("error: InvalidOperationException"), $"the phone couldn't do \"{command}\":\n{Output}");
            return printed;
        }

        /// <summary>
        /// Runs the commands one after the other.
        /// </summary>
        public void Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Do(command);
            }
        }

        /// <summary>
        /// Waits until the phone prints the text after the last command (fails after the timeout).
        /// </summary>
        public string WaitFor(string text, int seconds = 90)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!Recent.Contains(text))
            {
                Assert.True(DateTime.UtcNow < until && !_process.HasExited, $"the phone didn't print \"{text}\":\n{Output}");
                Thread.Sleep(50);
            }

            return Recent;
        }

        /// <summary>
        /// Waits until the phone shows the route (fails after the timeout with all it printed).
        /// </summary>
        public void ExpectRoute(string route, int seconds = 90)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (Route != route)
            {
                Assert.True(DateTime.UtcNow < until && !_process.HasExited, $"the phone isn't at {route}:\n{Output}");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits until the condition holds (fails after the timeout with all the phone printed).
        /// </summary>
        public void Eventually(Func<bool> condition, int seconds = 30, string what = "the condition didn't hold")
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, what + ":\n" + Output);
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Waits until the value at path shows on the phone (changes of other users come through
        /// the server).
        /// </summary>
        public void ExpectValue(string path, string value)
        {
            Eventually(() => Value(path) == value, 20, $"{path} isn't {value}");
        }

        /// <summary>
        /// The value of a property of the page's binding context, as the driver lists it.
        /// </summary>
        public string Value(string path)
        {
            int dot = path.LastIndexOf('.');
            string listed = Do(dot < 0 ? "list" : "list " + path.Substring(0, dot));
            string name = "  " + path.Substring(dot + 1) + " (";
            int at = listed.IndexOf(name, StringComparison.Ordinal);
            Assert.True(at >= 0, $"no property {path}:\n{listed}");
            int equals = listed.IndexOf(" = ", at, StringComparison.Ordinal) + 3;
            return listed.Substring(equals, listed.IndexOf('\n', equals) - equals).Trim().Trim('"');
        }

        private void Append(string line)
        {
            if (line != null)
            {
                lock (_lock)
                {
                    _output.Append(line).Append('\n');
                }
            }
        }

        /// <summary>
        /// Closes the app (the host sends it to sleep) and waits for the process to end.
        /// </summary>
        public void Dispose()
        {
            if (!_process.HasExited)
            {
                try
                {
                    _process.StandardInput.WriteLine("quit");
                    _process.StandardInput.Close();
                    if (!_process.WaitForExit(15000))
                    {
                        _process.Kill(true);
                    }
                }
                catch (Exception)
                {
                }
            }

            _process.Dispose();
        }
    }
}
