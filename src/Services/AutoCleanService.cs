/*
 * Keeps the scheduled clean's settings and last outcome in autoclean.json and runs the clean.
 * TurnOn and TurnOff register or remove the schtasks task through ScheduledTasks and record
 * Enabled. The task starts the exe with /autoclean, which calls Run. Run decides between a licence
 * refusal, too little junk and a clean, then logs and saves the result; every call loads and
 * rewrites the whole config.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MasterCleaner.Services
{
    public class AutoCleanConfig
    {
        public bool Enabled { get; set; }
        public int Hours { get; set; }
        public int MinJunkMB { get; set; }
        /// <summary>
        /// Stored as a round-trip ("o") text stamp, not as a DateTime.
        /// </summary>
        public string LastRunUtc { get; set; }
        /// <summary>"cleaned", "skipped: only SIZE" or "skipped: license".</summary>
        public string LastResult { get; set; }
        /// <summary>
        /// Written only when a run cleans, so after a skip it still holds the previous clean's
        /// total.
        /// </summary>
        public long LastFreedBytes { get; set; }
    }

    /// <summary>The scheduled clean: a Windows task starts the exe with /autoclean every few hours.</summary>
    public static class AutoCleanService
    {
        public const string TaskName = "LandaRex_MasterCleaner_AutoClean";

        static string ConfigFile => Path.Combine(AppPaths.DataDir, "autoclean.json");

        public static AutoCleanConfig Load() { return AppPaths.ReadJson<AutoCleanConfig>(ConfigFile); }

        static void Save(AutoCleanConfig cfg) { AppPaths.WriteJson(ConfigFile, cfg); }

        public static bool TurnOn(int hours, int junkMB)
        {
            var cfg = Load();
            cfg.Hours = hours;
            cfg.MinJunkMB = junkMB;
            // Enabled is true only when schtasks exits with 0, but Hours and MinJunkMB are saved
            // either way; hours 6 gives "/SC HOURLY /MO 6 /RL HIGHEST".
            cfg.Enabled = ScheduledTasks.Create(TaskName, "/autoclean", "/SC HOURLY /MO " + hours + " /RL HIGHEST");
            Save(cfg);
            return cfg.Enabled;
        }

        public static void TurnOff()
        {
            // The delete's outcome is ignored, so Enabled turns false even if no task existed.
            ScheduledTasks.Delete(TaskName);
            var cfg = Load();
            cfg.Enabled = false;
            Save(cfg);
        }

        /// <summary>The /autoclean start: cleans the default places, except the Recycle Bin,
        /// once there is at least MinJunkMB of junk and the licence allows it.</summary>
        public static void Run()
        {
            var cfg = Load();
            // Stamped before any check, so skipped runs record their time too.
            cfg.LastRunUtc = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            if (!AppState.License.CanUse)
                cfg.LastResult = "skipped: license";
            else
            {
                var targets = AppState.Targets.Where(t => t.DefaultOn && !t.IsRecycleBin).ToList();
                // Size is read just below, so each target is measured first.
                foreach (var t in targets) t.Measure();
                long junk = targets.Sum(t => t.Size);
                // The cast comes before the shift so large MB values cannot overflow int; 20 MB
                // becomes 20,971,520 bytes, and 12 MB of junk falls short.
                if (junk < ((long)cfg.MinJunkMB << 20))
                    cfg.LastResult = "skipped: only " + Format.Bytes(junk);
                else
                {
                    cfg.LastFreedBytes = targets.Sum(t => t.Clean().Bytes);
                    cfg.LastResult = "cleaned";
                }
            }
            AppPaths.Log("auto clean: " + cfg.LastResult);
            // Reached on every branch, so each run leaves its result on disk.
            Save(cfg);
        }
    }
}
