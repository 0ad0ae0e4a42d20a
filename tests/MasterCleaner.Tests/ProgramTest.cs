using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MasterCleaner.Services;
using Microsoft.Win32;
using ServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MasterCleaner.Tests
{
    /// <summary>Each test starts the program's services as App does, on its own temp folders,
    /// with the licence's registry key cleared and the server stand-in on a localhost port.</summary>
    public abstract class ProgramTest : IDisposable
    {
        /// <summary>
        /// Declared before StandIn so the port exists when the server starts; static fields
        /// initialise in text order.
        /// </summary>
        static readonly int StandInPort = FreePort();
        static readonly Server StandIn = Server.Start(StandInPort, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "offers.json"));

        /// <summary>
        /// Each test gets a new instance, and so a new unique folder.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "mc-test-" + Guid.NewGuid().ToString("N"));

        protected ProgramTest()
        {
            // Passing false means a missing key is not an error, so a first run works.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\LANDAREX\MasterCleaner", false);
            // Prefs sit under the root rather than under a machine folder, so UseMachine does not
            // change them.
            Environment.SetEnvironmentVariable("MASTERCLEANER_PREFS_DIR", Path.Combine(Root, "prefs"));
            UseMachine("this-pc");
            Start();
        }

        /// <summary>Another PC: its own data folder.</summary>
        protected void UseMachine(string name)
        {
            // Only services created after this call see the new folder.
            Environment.SetEnvironmentVariable("MASTERCLEANER_DATA_DIR", Path.Combine(Root, name));
        }

        /// <summary>What App.OnStartup does, with the servers at the stand-in.</summary>
        protected void Start(Action<AppSettings> change = null)
        {
            var settings = AppSettings.Load();
            settings.LicenseApiUrl = AtStandIn(settings.LicenseApiUrl);
            settings.ReferralApiUrl = AtStandIn(settings.ReferralApiUrl);
            settings.PromoApiUrl = AtStandIn(settings.PromoApiUrl);
            // Runs after the port change, so a test can override a URL entirely.
            change?.Invoke(settings);
            AppState.Settings = settings;
            AppState.License = new LicenseService(settings);
            // The referral service is tied to the licence service's machine id.
            AppState.Referral = new ReferralService(settings, AppState.License.MachineId);
            AppState.License.Touch();
        }

        static string AtStandIn(string url) { return new UriBuilder(url) { Port = StandInPort }.Uri.ToString(); }

        /// <summary>A folder holding files of these sizes, the last one in a subfolder.</summary>
        protected string Junk(string name, params int[] sizes)
        {
            string dir = Path.Combine(Root, name);
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            // Sizes 10, 20 and 30 give junk0.tmp and junk1.tmp in the folder and junk2.tmp in sub;
            // with no sizes, only the empty folders are made.
            for (int i = 0; i < sizes.Length; i++)
                File.WriteAllBytes(Path.Combine(dir, i == sizes.Length - 1 ? "sub" : "", "junk" + i + ".tmp"), new byte[sizes[i]]);
            return dir;
        }

        protected static List<CleanTarget> Targets(params string[] folders)
        {
            var list = new List<CleanTarget>();
            // Each folder becomes one target named after its last path part.
            foreach (var f in folders) list.Add(new CleanTarget("Junk " + Path.GetFileName(f), true, "*", f));
            return list;
        }

        /// <summary>A server that gives every request the same answer; the URL to reach it.</summary>
        protected static string Answering(string json)
        {
            var listener = new HttpListener();
            string url = "http://localhost:" + FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            // A background thread, so its endless loop does not keep the test process alive. Each
            // request gets the same bytes with the default status.
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var bytes = Encoding.UTF8.GetBytes(json);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return url;
        }

        static int FreePort()
        {
            // Port 0 makes the system pick a free port, which is read and then released for the
            // caller to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // Cleanup failures, such as files still in use, are ignored so they do not fail the
            // test.
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
