using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using ZaltaZo.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZaltaZo.Tests
{
    /// <summary>
    /// The server stand-in, started once in this process on a free loopback port, and the
    /// settings that point the phones at it and at the storage emulator the test command starts.
    /// </summary>
    public static class Backend
    {
        private static readonly Lazy<WebApplication> _server = new Lazy<WebApplication>(() =>
        {
            int port = FreePort();
            Url = $"http://127.0.0.1:{port}/";
            Environment.SetEnvironmentVariable("ZALTAZO_URL", Url);
            Environment.SetEnvironmentVariable("ZALTAZO_SIGNALR_HOST", $"127.0.0.1:{port}");
            Environment.SetEnvironmentVariable("ZALTAZO_SIGNALR_SECURE", "false");
            Environment.SetEnvironmentVariable("ZALTAZO_STORAGE", Storage);
            return ServerHost.StartAsync(Url.TrimEnd('/'), false, Storage).GetAwaiter().GetResult();
        });

        /// <summary>
        /// The storage emulator's development account.
        /// </summary>
        public const string Storage = "UseDevelopmentStorage=true";

        /// <summary>
        /// The server's address.
        /// </summary>
        public static string Url { get; private set; }

        /// <summary>
        /// A loopback port nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the server when it isn't running yet.
        /// </summary>
        public static void Ensure()
        {
            _ = _server.Value;
        }

        /// <summary>
        /// The last code mailed to an address, as the server printed it.
        /// </summary>
        public static string LastCode(string email)
        {
            var mail = Outbox.Mails.LastOrDefault(m => m.To == email.ToLowerInvariant() && m.Body.Contains("Code: "));
            return mail == null ? null : Regex.Match(mail.Body, @"Code: (\w+)").Groups[1].Value;
        }
    }
}
