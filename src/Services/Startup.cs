/*
 * Counts the entries that start with Windows from the per-user and machine Run keys, in both
 * native and WOW6432Node views, and from the user and common Startup folders. Each entry is looked
 * up in the matching StartupApproved key and left out when marked off there. A source that fails
 * to read is logged and counts zero, so the total undercounts rather than throws.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace MasterCleaner.Services
{
    /// <summary>The programs that start with Windows: the Run keys and the Startup folders,
    /// less those switched off in Task Manager.</summary>
    public static class Startup
    {
        const string Approved = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

        public static int CountEnabled()
        {
            int n = 0;
            // Both hives use the same key paths. The approved key names Run and Run32 keep the
            // native and WOW6432Node lists apart.
            foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                n += CountKey(hive, @"Software\Microsoft\Windows\CurrentVersion\Run", "Run");
                n += CountKey(hive, @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run", "Run32");
            }
            n += CountFolder(Registry.CurrentUser, Environment.GetFolderPath(Environment.SpecialFolder.Startup));
            n += CountFolder(Registry.LocalMachine, Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));
            return n;
        }

        static int CountKey(RegistryKey hive, string runKey, string approvedKey)
        {
            try
            {
                // A missing Run key counts zero. A missing approved key is null, so every entry
                // counts as enabled. The empty value name is the key's default value, not an
                // entry.
                using (var run = hive.OpenSubKey(runKey))
                using (var approved = hive.OpenSubKey(Approved + approvedKey))
                    return run == null ? 0 : run.GetValueNames().Count(v => v != "" && !Disabled(approved, v));
            }
            catch (Exception ex) { AppPaths.Log("startup: " + ex.Message); return 0; }
        }

        static int CountFolder(RegistryKey hive, string folder)
        {
            try
            {
                // The path is empty when the system has no such folder.
                if (folder == "" || !Directory.Exists(folder)) return 0;
                using (var approved = hive.OpenSubKey(Approved + "StartupFolder"))
                    return Directory.GetFiles(folder).Select(Path.GetFileName)
                        .Count(f => !f.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase) && !Disabled(approved, f));
            }
            catch (Exception ex) { AppPaths.Log("startup: " + ex.Message); return 0; }
        }

        // Task Manager keeps a switched-off entry with an odd first byte.
        static bool Disabled(RegistryKey approved, string name)
        {
            // e.g. a value starting 03 is off and one starting 02 is on. A missing or non-binary
            // value counts as on.
            return approved?.GetValue(name) is byte[] b && b.Length > 0 && (b[0] & 1) == 1;
        }
    }
}
