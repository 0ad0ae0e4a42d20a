using Microsoft.Win32;

namespace MasterCleaner.Services
{
    /// <summary>Switches the Windows Update service (wuauserv) off and on again.</summary>
    public static class WindowsUpdateControl
    {
        const string Service = "wuauserv";

        /// <summary>True while the service is disabled (Start = 4).</summary>
        public static bool IsOff
        {
            get
            {
                try
                {
                    using (var k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + Service))
                        return k != null && (k.GetValue("Start") as int?) == 4;
                }
                catch { return false; }
            }
        }

        public static void TurnOff()
        {
            ScheduledTasks.Run("sc.exe", "config " + Service + " start= disabled");
            Stop();
        }

        /// <summary>Back to its normal start (manual, started when needed) and running.</summary>
        public static void TurnOn()
        {
            ScheduledTasks.Run("sc.exe", "config " + Service + " start= demand");
            Start();
        }

        internal static void Stop() { ScheduledTasks.Run("net.exe", "stop " + Service); }

        internal static void Start() { ScheduledTasks.Run("net.exe", "start " + Service); }
    }
}
