// Stands in for the Android head (ZaltaZo.Droid), which can't be built here: starts the app on
// a phone without a screen and drives it from standard input.
using System;
using System.Linq;
using Xamarin.Essentials;

namespace ZaltaZo.Host
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Takes the settings' options, points the app at this machine, starts it and runs the
        /// driver until quit; the app is sent to sleep at the end, as when the phone leaves it.
        /// </summary>
        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                var setting = PhoneSetup.Settings.FirstOrDefault(s => s.Option == args[i]);
                if (setting.Option == null || i + 1 == args.Length)
                {
                    Console.WriteLine("options (or environment variables):");
                    foreach (var s in PhoneSetup.Settings)
                    {
                        Console.WriteLine($"  {s.Option} <value>   {s.Variable}, default {s.Default}");
                    }

                    Console.WriteLine(Driver.Help);
                    return args[i] == "--help" ? 0 : 2;
                }

                Environment.SetEnvironmentVariable(setting.Variable, args[++i]);
            }

            PhoneSetup.Apply();
            Console.WriteLine($"server {AppShellViewModel.URL}, SignalR {AppShellViewModel.IPSIGNALR}, data folder {FileSystem.AppDataDirectory}");
            Console.WriteLine(Driver.Help);
            Phone.Start(() => new App());
            new Driver(Console.Out).Run(Console.In, Console.IsInputRedirected);
            Phone.Sleep();
            return 0;
        }
    }
}
