using System;
using System.Diagnostics;
using System.Reflection;

namespace MasterCleaner.Services
{
    /// <summary>Windows Task Scheduler through schtasks: the tasks that start this exe on
    /// their own (auto clean, the assistant at logon).</summary>
    public static class ScheduledTasks
    {
        public static bool Exists(string name)
        {
            return Run("schtasks.exe", "/Query /TN \"" + name + "\"") == 0;
        }

        /// <summary>Creates or replaces a task that starts this exe with `arguments`;
        /// `schedule` is schtasks' own options, e.g. "/SC HOURLY /MO 6".</summary>
        public static bool Create(string name, string arguments, string schedule)
        {
            string exe = typeof(ScheduledTasks).Assembly.Location;
            return Run("schtasks.exe", "/Create /F /TN \"" + name + "\" /TR \"\\\"" + exe + "\\\" " + arguments + "\" " + schedule) == 0;
        }

        public static void Delete(string name)
        {
            Run("schtasks.exe", "/Delete /F /TN \"" + name + "\"");
        }

        /// <summary>Runs a Windows tool without a window and waits for it. Its exit code,
        /// or -1 when it could not run.</summary>
        internal static int Run(string exe, string arguments)
        {
            try
            {
                using (var p = Process.Start(new ProcessStartInfo(exe, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                    return p.WaitForExit(60000) ? p.ExitCode : -1;
            }
            catch (Exception ex)
            {
                AppPaths.Log(exe + ": " + ex.Message);
                return -1;
            }
        }
    }
}
