/*
 * Defines the JSON-shaped data for user-made reminders, task repeat timing and assistant
 * preferences. A CustomReminder is one-time when Date holds a yyyy-MM-dd day, and daily when Date
 * is empty. DoneOn records completion, and DoneFor, IsDone and Display derive their state from
 * these stored strings. The derived properties are marked ScriptIgnore, so JavaScriptSerializer
 * neither writes nor reads them. Property initializers supply defaults that stay in place when a
 * JSON object omits those keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Security.Principal;
using Microsoft.Win32;

namespace MasterCleaner.Services
{
    /// <summary>A reminder the user set up themselves, either one-time or repeating daily.</summary>
    public class CustomReminder
    {
        public string Id { get; set; }
        public string Time { get; set; }
        /// <summary>"yyyy-MM-dd" for a one-time reminder; empty = repeats every day.</summary>
        public string Date { get; set; }
        public string Text { get; set; }
        /// <summary>normal | urgent | emergency.</summary>
        public string Priority { get; set; } = "normal";
        /// <summary>
        /// Holds a yyyy-MM-dd day; for a daily reminder, DoneFor compares it with the day asked
        /// about.
        /// </summary>
        public string DoneOn { get; set; }

        public bool TryDate(out DateTime day)
        {
            // A null Date is passed as empty, so parsing fails instead of throwing; an empty Date,
            // which marks a daily reminder, returns false.
            return DateTime.TryParseExact(Date ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day);
        }

        public bool DoneFor(DateTime day)
        {
            // A one-time reminder counts as done on every day once DoneOn is non-empty; a daily
            // one counts only when DoneOn equals that day's date, so a mark left from yesterday
            // reads as not done today.
            return !string.IsNullOrEmpty(DoneOn) && (!EveryDay || DoneOn == day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        [System.Web.Script.Serialization.ScriptIgnore]
        public bool EveryDay { get { return string.IsNullOrEmpty(Date); } }
        [System.Web.Script.Serialization.ScriptIgnore]
        public bool IsDone { get { return DoneFor(DateTime.Today); } }
        [System.Web.Script.Serialization.ScriptIgnore]
        public string PriorityLabel { get { return Priority == "emergency" ? "Emergency" : Priority == "urgent" ? "Urgent" : null; } }
        [System.Web.Script.Serialization.ScriptIgnore]
        public string Display
        {
            get
            {
                DateTime day;
                TimeSpan ts;
                // A Date that fails parsing is shown as stored, and an unparsed Time is shown the
                // same way further on.
                string when = EveryDay ? "Every day" : TryDate(out day) ? day.ToString("d MMM yyyy", CultureInfo.InvariantCulture) : Date;
                return when + "  ·  " + (AssistantService.TryTime(Time, out ts) ? AssistantService.Time12(ts) : Time) + "  ·  " + Text;
            }
        }
    }

    public class TaskRules
    {
        public int UrgentRepeatMinutes { get; set; } = 30;
        public int EmergencyRepeatMinutes { get; set; } = 10;
    }

    public class AssistantPrefs
    {
        public bool Enabled { get; set; }
        public bool Prayer { get; set; } = true;
        public string City { get; set; } = "Dhaka";
        public Dictionary<string, string> PrayerFixed { get; set; } = new Dictionary<string, string>();
        public bool Meals { get; set; } = true;
        public string Breakfast { get; set; } = "08:30";
        public string Lunch { get; set; } = "13:30";
        public string Dinner { get; set; } = "21:00";
        public bool EyeBreak { get; set; } = true;
        public int EyeBreakMinutes { get; set; }
        public List<CustomReminder> Reminders { get; set; } = new List<CustomReminder>();
        public string RobotDesign { get; set; } = "buddy";
        public bool SoundOn { get; set; } = true;
        public bool VoiceOn { get; set; } = true;
        public string VoiceGender { get; set; } = "female";
        public string VoiceLang { get; set; } = "bn";
        public string LastPromoUtc { get; set; }
        public List<long> SeenPromos { get; set; } = new List<long>();
        public Dictionary<string, string> PromoShown { get; set; } = new Dictionary<string, string>();
        public bool Advisor { get; set; } = true;
        public Dictionary<string, string> AdviceShown { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Unlike the lists above, it has no initializer, so it stays null when the JSON lacks it.
        /// </summary>
        public List<string> ReminderTags { get; set; }
        public bool KeepBubbles { get; set; }
        public int BubbleSeconds { get; set; }
    }
}
