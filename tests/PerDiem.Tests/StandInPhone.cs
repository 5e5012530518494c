using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace PerDiem.Tests
{
    /// <summary>
    /// Runs the app as the README's start command does, on the stand-in phone beside the server
    /// stand-in, and gives back what the phone printed.
    /// </summary>
    public sealed class StandInPhone : IDisposable
    {
        readonly Process server;

        public StandInPhone()
        {
            int port = FreePort();
            server = Start("GalvivoApi.dll", port.ToString(), new Dictionary<string, string>());
            server.StandardOutput.ReadLine();
            Server = "http://127.0.0.1:" + port;
            FirstLaunchOutput = Run(FirstLaunchHome = NewHome(), "screen\ntap nextButton\nscreen\ntap skipButton\nscreen");
            LaunchedHome = Copy(FirstLaunchHome);
            SecondStartOutput = Run(LaunchedHome, "screen\ntap continueButton\nscreen");
        }

        public string Server { get; }

        /// <summary>A device home after the first launch, with its download and a session.</summary>
        public string FirstLaunchHome { get; }

        public string FirstLaunchOutput { get; }

        /// <summary>FirstLaunchHome after a second start, which showed what is new once.</summary>
        public string LaunchedHome { get; }

        public string SecondStartOutput { get; }

        /// <summary>What each command printed, by the command's place in the input.</summary>
        public static string[] Screens(string output) => ("\n" + output).Split("\n> ")[1..];

        /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewHome() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "perdiem-device-" + Guid.NewGuid())).FullName;

        /// <summary>A copy of LaunchedHome, so each test starts from the same device.</summary>
        public string CopyOfLaunchedHome() => Copy(LaunchedHome);

        static string Copy(string from)
        {
            string home = NewHome();
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(home, Path.GetFileName(file)));
            return home;
        }

        public string Run(string home, string commands, Dictionary<string, string> settings = null)
        {
            settings = new Dictionary<string, string>(settings ?? new Dictionary<string, string>());
            settings.TryAdd("GALVIVO_SERVER", Server);
            settings["DEVICE_HOME"] = home;
            using var phone = Start("PerDiem.Host.dll", "", settings);
            phone.StandardInput.Write(commands + "\n");
            phone.StandardInput.Close();
            var output = phone.StandardOutput.ReadToEndAsync();
            Assert.True(phone.WaitForExit(120000), "the phone did not end");
            return output.Result;
        }

        static Process Start(string program, string arguments, Dictionary<string, string> settings)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program) + " " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (var setting in settings)
                start.Environment[setting.Key] = setting.Value;
            var process = Process.Start(start);
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        public void Dispose() => server.Kill();
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<StandInPhone>
    {
    }
}
