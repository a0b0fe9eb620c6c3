using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zendavex.Tests
{
    /// <summary>The app on the device stand-in against a fresh API stand-in, with a database of its own.</summary>
    public sealed class AppSession : IDisposable
    {
        readonly List<string> _screens = new List<string>();
        WebApplication _server;

        public AppSession(bool startServer = true, bool startApp = true)
        {
            // Each session gets its own folder, so Db() and the app see a database that no other
            // test has touched.
            DataDir = Directory.CreateTempSubdirectory("zendavex").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            Environment.SetEnvironmentVariable("ZENDAVEX_API_URL", Url);
            if (startServer)
                StartServer();
            if (startApp)
                Device.Start();
        }

        public string DataDir { get; }
        public string Url { get; }
        public Device.Device Device { get; } = new Device.Device(TextWriter.Null) { WaitMs = 10000, QuietMs = 150 };

        public SQLiteConnection Db() => new SQLiteConnection(Path.Combine(DataDir, "zendavex.db"));

        public void StartServer()
        {
            _server = ApiServer.Program.Build(Url);
            _server.Start();
        }

        public void StopServer()
        {
            _server?.StopAsync().Wait();
            _server = null;
        }

        /// <summary>Runs the commands as a person types them; returns the last screen.</summary>
        public string Run(params string[] commands)
        {
            // Clearing first means WaitFor only matches screens produced by this call's commands
            // or later.
            _screens.Clear();
            foreach (var command in commands)
                _screens.Add(Device.Run(command));
            return _screens.Last();
        }

        /// <summary>The latest screen since the last Run that shows the text, waiting for it.</summary>
        public string WaitFor(string text)
        {
            // Up to 100 polls, 100 ms apart, so roughly ten seconds before the test fails.
            for (int i = 0; i < 100; i++)
            {
                var screen = _screens.LastOrDefault(s => s.Contains(text));
                if (screen != null)
                    return screen;
                Thread.Sleep(100);
                _screens.Add(Device.Screen());
            }
            // The failure message carries the last screen, which shows what was displayed instead.
            Assert.Fail("Never shown: " + text + "\n" + _screens.Last());
            return null;
        }

        public string Login(string userName, string password, int location)
        {
            // "allow" answers the location permission request the app raises on start, before the
            // login fields are filled.
            Run("allow", "type user_name " + userName, "type password " + password, "item login_location " + location, "tap login");
            return WaitFor("=== DashboardActivity");
        }

        /// <summary>A woman screened on the device: BP 150/95 and 145/92, fasting 9 h with 7.5 mmol/L, referred with voucher V-001.</summary>
        public static readonly string[] ScreenReferredWoman =
        {
            "tap fabMain", "tap fabScreen", "type first_name Jane", "type last_name Wanjiru", "type year_of_birth 1970", "item sex 1",
            "tap pregnant", "type phone_number 0712345678", "tap next", "type height 160", "type weight 70", "tap next",
            "type bp_systolic 150", "type bp_diastolic 95", "tap add_reading", "type bp_systolic 145", "type bp_diastolic 92", "tap next",
            "type hours_last_meal 9", "type blood_sugar 7.5", "tap next", "item referral_facility 1", "type voucher_number V-001", "tap next"
        };

        public void Dispose()
        {
            Android.Runtime.Host.Stop();
            StopServer();
        }
    }
}
