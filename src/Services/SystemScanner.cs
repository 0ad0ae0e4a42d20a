/*
 * Checks the PC's health: it measures the junk targets, counts startup programs and reads how full
 * the system drive is. Through the Windows Storage WMI classes it also reads the system disk's
 * type and health. Rate runs last because it reads every field the other steps fill, turning them
 * into a 0 to 100 score with one issue per problem found. Failed readings are logged and leave
 * zero or "Unknown", which Rate treats as nothing to report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace MasterCleaner.Services
{
    public class ScanIssue
    {
        public string Title { get; set; }
        public string ActionText { get; set; }
        /// <summary>"clean", "cleanpage" or a page key.</summary>
        public string Action { get; set; }
    }

    public class ScanResult
    {
        /// <summary>0 to 100.</summary>
        public int Score { get; set; }
        public long JunkBytes { get; set; }
        public int StartupCount { get; set; }
        /// <summary>0 when the system drive could not be read.</summary>
        public long DiskTotal { get; set; }
        public double DiskUsedPct { get; set; }
        /// <summary>"HDD", "SSD" or "Unknown".</summary>
        public string DiskType { get; set; } = "Unknown";
        /// <summary>"Good", "Warning", "Bad" or "Unknown".</summary>
        public string DiskHealth { get; set; } = "Unknown";
        public List<ScanIssue> Issues { get; set; } = new List<ScanIssue>();
    }

    public static class SystemScanner
    {
        /// <summary>
        /// 10 MiB; less junk than this is not reported.
        /// </summary>
        const long JunkWorthCleaning = 10L << 20;

        public static ScanResult Scan(List<CleanTarget> targets)
        {
            var r = new ScanResult();
            // Targets are measured here because Size is read next. Only default-on targets count,
            // so the thumbnail cache is not in the total.
            foreach (var t in targets) t.Measure();
            r.JunkBytes = targets.Where(t => t.DefaultOn).Sum(t => t.Size);
            r.StartupCount = Startup.CountEnabled();
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
                r.DiskTotal = drive.TotalSize;
                // e.g. 500 GB total with 100 GB free gives 80.
                r.DiskUsedPct = 100.0 * (drive.TotalSize - drive.TotalFreeSpace) / drive.TotalSize;
            }
            catch (Exception ex) { AppPaths.Log("scan drive: " + ex.Message); }
            ReadSystemDisk(r);
            Rate(r);
            return r;
        }

        /// <summary>Type and health of the disk Windows is on; "Unknown" when it can't tell.</summary>
        public static void ReadSystemDisk(ScanResult r)
        {
            // Reset first so that any failure below leaves both Unknown.
            r.DiskType = r.DiskHealth = "Unknown";
            try { ReadStorage(r); }
            catch (Exception ex) { AppPaths.Log("disk type: " + ex.Message); }
        }

        static void ReadStorage(ScanResult r)
        {
            const string scope = @"root\Microsoft\Windows\Storage";
            char letter = char.ToUpperInvariant(Environment.SystemDirectory[0]);
            object disk = null;
            using (var s = new ManagementObjectSearcher(scope, "SELECT DiskNumber, DriveLetter FROM MSFT_Partition"))
                foreach (ManagementObject mo in s.Get())
                    if (mo["DriveLetter"] is char c && char.ToUpperInvariant(c) == letter) disk = mo["DiskNumber"];
            // No partition carries the system drive letter, so both stay Unknown.
            if (disk == null) return;
            // Looks up the physical disk whose DeviceId equals the partition's disk number. If
            // several rows come back, the last one wins.
            using (var s = new ManagementObjectSearcher(scope, "SELECT MediaType, HealthStatus FROM MSFT_PhysicalDisk WHERE DeviceId='" + disk + "'"))
                foreach (ManagementObject mo in s.Get())
                {
                    int media = Convert.ToInt32(mo["MediaType"]);       // 3 HDD, 4 SSD
                    int health = Convert.ToInt32(mo["HealthStatus"]);   // 0 healthy, 1 warning, 2 unhealthy
                    r.DiskType = media == 3 ? "HDD" : media == 4 ? "SSD" : "Unknown";
                    r.DiskHealth = health == 0 ? "Good" : health == 1 ? "Warning" : health == 2 ? "Bad" : "Unknown";
                }
        }

        /// <summary>The score and the issues behind it.</summary>
        static void Rate(ScanResult r)
        {
            // Built-in rules are used when the settings are not loaded.
            var rules = AppState.Settings?.Advisor ?? new AdvisorRules();
            int score = 100;
            if (r.JunkBytes >= JunkWorthCleaning)
            {
                // Takes 5 plus 1 per 100 MiB, at most 30: 50 MiB costs 5, 1,000 MiB costs 15, and
                // 3,000 MiB is capped at 30.
                score -= (int)Math.Min(30, 5 + (r.JunkBytes >> 20) / 100);
                r.Issues.Add(new ScanIssue { Title = Format.Bytes(r.JunkBytes) + " of junk files can be removed.", ActionText = "Clean now", Action = "clean" });
            }
            if (r.StartupCount > rules.StartupMax)
            {
                // Costs 2 points per program over the limit, at most 20: with a limit of 8, 12
                // programs cost 8.
                score -= Math.Min(20, 2 * (r.StartupCount - rules.StartupMax));
                r.Issues.Add(new ScanIssue { Title = r.StartupCount + " programs start with Windows and slow it down.", ActionText = "Startup apps", Action = "startup" });
            }
            // Skipped when the drive could not be read. e.g. a DiskFreePct of 10 flags use above
            // 90%.
            if (r.DiskTotal > 0 && r.DiskUsedPct > 100 - rules.DiskFreePct)
            {
                score -= 15;
                r.Issues.Add(new ScanIssue { Title = "The system drive is almost full.", ActionText = "Choose what to clean", Action = "cleanpage" });
            }
            if (r.DiskHealth == "Warning" || r.DiskHealth == "Bad")
            {
                score -= r.DiskHealth == "Bad" ? 30 : 15;
                r.Issues.Add(new ScanIssue { Title = "Your disk shows signs of failing. Back up your files now.", ActionText = "Get help", Action = "help" });
            }
            // Clamped so the score stays within 0 to 100.
            r.Score = Math.Max(0, score);
        }
    }
}
