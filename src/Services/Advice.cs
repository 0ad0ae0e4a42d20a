using System.Collections.Generic;

namespace MasterCleaner.Services
{
    /// <summary>One thing the advisor wants to tell the user.</summary>
    public class Advice
    {
        /// <summary>
        /// Alert marks an urgent item. The checks set it for licence, crash and failing-disk
        /// findings, and for a system drive under 5% free.
        /// </summary>
        public string Id { get; set; }
        public string Text { get; set; }
        public string VoiceId { get; set; }
        public bool Alert { get; set; }
        /// <summary>"whatsapp", "clean", "app" or null.</summary>
        public string Action { get; set; }
        public string Button { get; set; }
        public string WhatsAppText { get; set; }
    }

    /// <summary>The "Advisor" section of settings.json; each rule has a default.</summary>
    public class AdvisorRules
    {
        public int FirstCheckMinutes { get; set; } = 10;
        public int CheckEveryHours { get; set; } = 6;
        public int MaxPerDay { get; set; } = 2;
        /// <summary>Days before the same advice is told again, by advice Id.</summary>
        public Dictionary<string, int> RepeatDays { get; set; } = new Dictionary<string, int>();
        public int ActivationWarnDays { get; set; } = 30;
        public int CrashDays { get; set; } = 7;
        public int CrashCount { get; set; } = 3;
        public int RamUsePct { get; set; } = 85;
        public int CpuUsePct { get; set; } = 80;
        public int DiskFreePct { get; set; } = 10;
        public int StartupMax { get; set; } = 8;
        public int RestartDays { get; set; } = 7;
    }
}
