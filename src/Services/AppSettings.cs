using System;
using System.IO;
using System.Threading;
using System.Web.Script.Serialization;

namespace MasterCleaner.Services
{
    public class AppSettings
    {
        public string Website { get; set; }
        public string WhatsApp { get; set; }
        /// <summary>Display form of WhatsApp shown to the user, kept apart from the
        /// digits-only value.</summary>
        public string WhatsAppDisplay { get; set; }
        public string BuyUrl { get; set; }
        public string GuideUrl { get; set; }
        public int TrialDays { get; set; }
        public string LicenseApiUrl { get; set; }
        public string ReferralApiUrl { get; set; }
        public string PromoApiUrl { get; set; }
        public int PromoCheckHours { get; set; }
        /// <summary>Base URL that appended with the user's reference code becomes their link,
        /// e.g. "https://shop.example/?ref=" → "https://shop.example/?ref=042".</summary>
        public string ReferralLinkBase { get; set; }
        public string ProductCode { get; set; }
        public int[] AutoCleanHourOptions { get; set; }
        public int[] AutoCleanJunkOptionsMB { get; set; }
        public int[] EyeBreakMinuteOptions { get; set; }
        public System.Collections.Generic.Dictionary<string, PrayerRule> PrayerReminders { get; set; }
        public AdvisorRules Advisor { get; set; }
        public TaskRules Tasks { get; set; }
        public string[] ReminderTags { get; set; }
        public int[] BubbleSecondOptions { get; set; }

        /// <summary>settings.json lives next to the exe. A missing or unreadable file retries
        /// briefly before giving up rather than failing outright.</summary>
        public static AppSettings Load()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    if (!File.Exists(path)) throw new FileNotFoundException("settings.json is missing next to MasterCleaner.exe.", path);
                    return new JavaScriptSerializer().Deserialize<AppSettings>(File.ReadAllText(path));
                }
                catch (Exception) when (attempt < LoadTries)
                {
                    Thread.Sleep(LoadWaitMs);
                }
            }
        }

        private const int LoadTries = 20;
        private const int LoadWaitMs = 100;
    }

    public class PrayerRule
    {
        public string At { get; set; }
        public int? After { get; set; }
    }
}
