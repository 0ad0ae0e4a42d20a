/*
 * Keeps the desktop assistant's preferences in assistant.json under the per-user prefs folder and
 * decides which messages it should show and when. Every pref edit reloads the file, applies one
 * change and writes it back. Turning the assistant on or off goes through a logon scheduled task
 * and named events that a running assistant process listens for. The message builders compare the
 * current time with the prefs and record what has fired in caller-owned sets keyed by day, so the
 * caller must keep the same `fired` and `taskShown` collections across calls for each message to
 * come only once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;

namespace MasterCleaner.Services
{
    /// <summary>One reminder/update notification.</summary>
    public class AssistantMessage
    {
        public string Text;
        public string Button;
        /// <summary>
        /// Set together with Button in every message here that has a button; it is the action for
        /// that button.
        /// </summary>
        public Action OnButton;
        /// <summary>
        /// Names a recorded clip, such as "meal_lunch", or "prayer_" plus the lower-cased prayer
        /// name.
        /// </summary>
        public string VoiceId;
        public bool Alert;
        /// <summary>
        /// A sticky message gets no timeout from BubbleTime; only DueTasks sets it.
        /// </summary>
        public bool Sticky;
        /// <summary>
        /// Only DueTasks sets this, to the reminder's Id.
        /// </summary>
        public string Key;
    }

    /// <summary>The desktop assistant's side of the services: its saved prefs, its switches,
    /// and what it has to say when.</summary>
    public static class AssistantService
    {
        /// <summary>
        /// Names shared with the assistant process: the task registered with the scheduler, and two
        /// events that process can open. TurnOn treats the existence of the exit event as proof
        /// that an assistant is already running.
        /// </summary>
        public const string TaskName = "LandaRex_MasterCleaner_Assistant";
        public const string ExitEvent = "LandaRex_MasterCleaner_Assistant_Exit";
        public const string ReloadEvent = "LandaRex_MasterCleaner_Assistant_Reload";
        /// <summary>How long after its time a reminder still comes, so a late start does not replay the day.</summary>
        static readonly TimeSpan DueWindow = TimeSpan.FromMinutes(5);
        /// <summary>
        /// With 3, the trial warning comes while 3, 2, 1 or 0 days remain.
        /// </summary>
        const int TrialWarnDays = 3;
        /// <summary>
        /// Used when neither the prefs nor settings give a positive number of seconds.
        /// </summary>
        const int DefaultBubbleSeconds = 15;

        /// <summary>
        /// Recomputed on each use; PrefsDir creates the folder if it is missing.
        /// </summary>
        static string PrefsFile => Path.Combine(AppPaths.PrefsDir, "assistant.json");

        // ---- prefs ----

        public static AssistantPrefs Load() { return AppPaths.ReadJson<AssistantPrefs>(PrefsFile); }

        /// <summary>
        /// WriteJson logs write errors instead of throwing, so a failed save is silent to callers.
        /// </summary>
        public static void Save(AssistantPrefs prefs) { AppPaths.WriteJson(PrefsFile, prefs); }

        /// <summary>When the saved prefs last changed.</summary>
        public static DateTime PrefsChangedAt => File.GetLastWriteTimeUtc(PrefsFile);

        /// <summary>Changes one thing in the saved prefs.</summary>
        static void Change(Action<AssistantPrefs> edit)
        {
            // Loads from disk instead of using a caller's copy, so the edit lands on whatever is
            // saved now rather than on a stale copy.
            var saved = Load();
            edit(saved);
            Save(saved);
        }

        public static void SetDone(string id, string day)
        {
            // Marks every reminder with that id; when none matches, the file is still rewritten
            // unchanged.
            Change(p => { foreach (var r in p.Reminders.Where(r => r.Id == id)) r.DoneOn = day; });
        }

        public static void SaveDesign(string code)
        {
            Change(p => p.RobotDesign = code);
            // A new design is signalled to the running robot right away; SaveTags sends no signal.
            NotifyChanged();
        }

        public static void SaveTags(List<string> tags)
        {
            Change(p => p.ReminderTags = tags);
        }

        /// <summary>Tells the running robot to read its prefs again.</summary>
        public static void NotifyChanged() { Signal(ReloadEvent); }

        static void Signal(string name)
        {
            try
            {
                // When no process has created the event, nothing happens and no error is logged.
                if (EventWaitHandle.TryOpenExisting(name, out var ev))
                    using (ev) ev.Set();
            }
            catch (Exception ex) { AppPaths.Log("assistant signal: " + ex.Message); }
        }

        // ---- on and off ----

        /// <summary>Starts the robot at every logon, and now.</summary>
        public static bool TurnOn()
        {
            // If the scheduled task cannot be created, the prefs stay as they were and false is
            // returned.
            if (!ScheduledTasks.Create(TaskName, "/assistant", "/SC ONLOGON /RL LIMITED")) return false;
            Change(p => p.Enabled = true);
            // An existing exit event means an assistant is already running, so only the handle
            // just opened is released and no second copy starts.
            if (EventWaitHandle.TryOpenExisting(ExitEvent, out var running)) running.Dispose();
            else
                try { Process.Start(typeof(ScheduledTasks).Assembly.Location, "/assistant"); }
                catch (Exception ex) { AppPaths.Log("assistant start: " + ex.Message); }
            // Still true when starting the process failed; that failure is only logged.
            return true;
        }

        public static void TurnOff()
        {
            // Disables the prefs first, then removes the logon task, and only then asks the
            // running robot to exit.
            Change(p => p.Enabled = false);
            ScheduledTasks.Delete(TaskName);
            Signal(ExitEvent);
        }

        // ---- small helpers ----

        /// <summary>"HH:mm".</summary>
        public static bool TryTime(string s, out TimeSpan time)
        {
            // A null string is parsed as "", which fails; on failure the time is zero and false is
            // returned.
            bool ok = DateTime.TryParseExact(s ?? "", "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t);
            time = t.TimeOfDay;
            return ok;
        }

        /// <summary>"h:mm AM".</summary>
        public static string Time12(TimeSpan time)
        {
            // For example, 13:05 becomes "1:05 PM".
            return DateTime.Today.Add(time).ToString("h:mm tt", CultureInfo.InvariantCulture);
        }

        public static void OpenUrl(string url)
        {
            // Shell execution is what lets a URL open in the default handler.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) { AppPaths.Log("open " + url + ": " + ex.Message); }
        }

        [StructLayout(LayoutKind.Sequential)]
        struct LASTINPUTINFO { public uint cbSize; public uint dwTime; }

        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO info);

        /// <summary>Time since the last keyboard or mouse input.</summary>
        public static TimeSpan IdleTime()
        {
            try
            {
                // cbSize must hold the struct's size before the call.
                var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
                // Unsigned, unchecked subtraction stays correct across the 32-bit tick counter's
                // wraparound: a tick count of 100 with dwTime 4294967196 gives 200 ms.
                if (GetLastInputInfo(ref info)) return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.dwTime));
            }
            catch (Exception ex) { AppPaths.Log("idle time: " + ex.Message); }
            // A failed call reports zero, the same as fresh input.
            return TimeSpan.Zero;
        }

        // ---- what to say ----

        // From each hour on: the greeting and its recorded clip.
        static readonly Tuple<int, string, string>[] Greetings =
        {
            Tuple.Create(0, "অনেক রাত হয়েছে! বেশি রাত জাগলে শরীর খারাপ করবে, একটু বিশ্রাম নিন।", "greet_night"),
            Tuple.Create(5, "শুভ সকাল! আমি আপনার পিসির সহকারী, আজ সারাদিন পাশে আছি।", "greet_morning"),
            Tuple.Create(12, "শুভ দুপুর! আমি আছি, দরকার হলে আমার ওপর ক্লিক করুন।", "greet_noon"),
            Tuple.Create(16, "শুভ বিকেল! কাজের ফাঁকে একটু চা খেয়ে নিন।", "greet_afternoon"),
            Tuple.Create(18, "শুভ সন্ধ্যা! আজকের কাজ কেমন চলছে?", "greet_evening"),
            Tuple.Create(23, "অনেক রাত হয়েছে! বেশি রাত জাগলে শরীর খারাপ করবে, একটু বিশ্রাম নিন।", "greet_night"),
        };

        /// <summary>
        /// Picks the last entry whose start hour is at or before now: hour 14 gives the 12 entry,
        /// 23 the 23 entry, and 3 the 0 entry, which makes a match certain.
        /// </summary>
        static Tuple<int, string, string> GreetingNow() { return Greetings.Last(g => DateTime.Now.Hour >= g.Item1); }

        public static string Greeting() { return GreetingNow().Item2; }

        public static string GreetingVoice() { return GreetingNow().Item3; }

        /// <summary>The reminder time of a prayer from settings: a fixed time, else some
        /// minutes after it starts, else when it starts.</summary>
        public static TimeSpan PrayerAuto(string name, TimeSpan start)
        {
            PrayerRule rule = null;
            // With no settings or no reminder rules, rule stays null and the start time is used.
            AppState.Settings?.PrayerReminders?.TryGetValue(name, out rule);
            // A parsable fixed At time wins; otherwise After minutes are added, so a start of
            // 13:15 with After 10 gives 13:25.
            if (rule != null && TryTime(rule.At, out var at)) return at;
            return rule?.After != null ? start + TimeSpan.FromMinutes(rule.After.Value) : start;
        }

        /// <summary>The user's own time for a prayer, else PrayerAuto.</summary>
        public static TimeSpan PrayerReminder(AssistantPrefs prefs, string name, TimeSpan start)
        {
            string own = null;
            // A saved own time that does not parse falls back to the settings rule.
            if (prefs.PrayerFixed != null && prefs.PrayerFixed.TryGetValue(name, out own) && TryTime(own, out var time)) return time;
            return PrayerAuto(name, start);
        }

        /// <summary>Prayers, meals and normal reminders whose time has just come, each once.</summary>
        public static IEnumerable<AssistantMessage> DueReminders(AssistantPrefs prefs, DateTime now, HashSet<string> fired)
        {
            var due = new List<AssistantMessage>();
            // Invariant culture keeps the day part of the fired keys the same whatever the user's
            // culture.
            string day = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            void Check(string key, TimeSpan at, string text, string voiceId)
            {
                DateTime time = now.Date + at;
                // Due only from its time up to five minutes later, and fired.Add fails on a repeat
                // key, so each fires once a day. A 13:25 reminder checked at 13:28 is added; first
                // checked at 13:31, it is skipped for the day. The key is only recorded inside the
                // window.
                if (now < time || now - time > DueWindow || !fired.Add(key + "|" + day)) return;
                due.Add(new AssistantMessage { Text = text, VoiceId = voiceId });
            }

            if (prefs.Prayer)
            {
                var times = PrayerTimes.For(now.Date, PrayerTimes.FindCity(prefs.City));
                for (int i = 0; i < PrayerTimes.Names.Length; i++)
                {
                    string n = PrayerTimes.Names[i];
                    Check("prayer:" + n, PrayerReminder(prefs, n, times[n]),
                        PrayerTimes.NamesBn[i] + "-এর নামাজের সময় হয়েছে। কাজ একটু রেখে নামাজ পড়ে নিন।", "prayer_" + n.ToLowerInvariant());
                }
            }
            if (prefs.Meals)
            {
                // Meal times that do not parse are skipped without a message.
                if (TryTime(prefs.Breakfast, out var b)) Check("meal:breakfast", b, "সকালের নাস্তার সময় হয়েছে। খালি পেটে কাজ নয়, আগে খেয়ে নিন।", "meal_breakfast");
                if (TryTime(prefs.Lunch, out var l)) Check("meal:lunch", l, "দুপুরের খাবারের সময় হয়েছে। একটু বিরতি নিয়ে খেয়ে নিন।", "meal_lunch");
                if (TryTime(prefs.Dinner, out var d)) Check("meal:dinner", d, "রাতের খাবারের সময় হয়েছে। খেয়ে নিন, তারপর আবার কাজ।", "meal_dinner");
            }
            // Urgent and emergency reminders are left to DueTasks.
            foreach (var r in Today(prefs, now).Where(r => !IsTask(r)))
                if (TryTime(r.Time, out var t)) Check("reminder:" + r.Id, t, r.Text, "reminder");
            return due;
        }

        /// <summary>Urgent and emergency reminders past their time and not done, again and
        /// again until done; while the robot is hidden only emergencies.</summary>
        public static IEnumerable<AssistantMessage> DueTasks(AssistantPrefs prefs, DateTime now, HashSet<string> fired,
            Dictionary<string, DateTime> taskShown, bool away, Action<string> markDone)
        {
            // Without settings, TaskRules' own defaults set the repeat gaps.
            var rules = AppState.Settings?.Tasks ?? new TaskRules();
            var due = new List<AssistantMessage>();
            foreach (var r in Today(prefs, now).Where(IsTask))
            {
                bool emergency = r.Priority == "emergency";
                // Unlike DueReminders there is no upper window: a task stays due from its time
                // until it is done.
                if ((away && !emergency) || !TryTime(r.Time, out var t) || now < now.Date + t) continue;
                int every = emergency ? rules.EmergencyRepeatMinutes : rules.UrgentRepeatMinutes;
                // taskShown holds when each task was last shown; with a 5 minute gap, a task shown
                // at 10:00 is skipped at 10:03 and shown again at 10:05.
                if (taskShown.TryGetValue(r.Id, out var shown) && now - shown < TimeSpan.FromMinutes(every)) continue;
                taskShown[r.Id] = now;
                string id = r.Id;
                due.Add(new AssistantMessage
                {
                    Text = (emergency ? "জরুরি: " : "মনে করিয়ে দিচ্ছি: ") + r.Text,
                    VoiceId = emergency ? "task_emergency" : "task_urgent",
                    Alert = true, Sticky = true, Key = id,
                    Button = "Done", OnButton = () => markDone(id),
                });
            }
            return due;
        }

        static bool IsTask(CustomReminder r) { return r.Priority == "urgent" || r.Priority == "emergency"; }

        /// <summary>The custom reminders for that day that are not done yet.</summary>
        static IEnumerable<CustomReminder> Today(AssistantPrefs prefs, DateTime now)
        {
            // Since && binds tighter than ||, this means every-day reminders or ones dated for
            // that day, in both cases only those not done for that day.
            return prefs.Reminders.Where(r => (r.EveryDay || r.TryDate(out var day) && day == now.Date) && !r.DoneFor(now.Date));
        }

        /// <summary>Once a day near the end of the trial and after it.</summary>
        public static AssistantMessage LicenseReminder(DateTime now, HashSet<string> fired)
        {
            var license = AppState.License;
            string text, voiceId;
            if (license.Status == LicenseStatus.Expired)
            {
                text = license.WasLicensed
                    ? "আপনার লাইসেন্সের মেয়াদ শেষ হয়ে গেছে। লাইসেন্স নবায়ন করলে আমি আবার পিসি পরিষ্কার রাখতে পারব।"
                    : "আপনার ফ্রি ট্রায়াল শেষ। লাইসেন্স নিলে আমি আবার পিসি পরিষ্কার করে দিতে পারব।";
                voiceId = license.WasLicensed ? "license_ended" : "trial_ended";
            }
            else if (license.Status == LicenseStatus.Trial && license.TrialDaysLeft <= TrialWarnDays)
            {
                text = "আপনার ফ্রি ট্রায়ালের আর " + license.TrialDaysLeft + " দিন বাকি। পিসি পরিষ্কার রাখতে এখনই লাইসেন্স নিয়ে নিন।";
                voiceId = "trial_ending";
            }
            else return null;
            // At most one license message per day.
            if (!fired.Add("license|" + now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))) return null;
            return new AssistantMessage { Text = text, VoiceId = voiceId, Alert = true, Button = "Buy a license", OnButton = () => OpenUrl(license.BuyLink) };
        }

        /// <summary>An offer from the offers server.</summary>
        public class Promo
        {
            public long id { get; set; }
            public string text { get; set; }
            public string button { get; set; }
            public string url { get; set; }
        }

        /// <summary>The first offer not yet seen, recorded as seen; null when none or no server.</summary>
        public static AssistantMessage NextPromo(AssistantPrefs prefs)
        {
            // A blank or missing URL turns offers off without any network call.
            string url = AppState.Settings?.PromoApiUrl;
            if (string.IsNullOrWhiteSpace(url)) return null;
            try
            {
                string json;
                // A synchronous download, so the caller waits for the server.
                using (var web = new WebClient { Encoding = Encoding.UTF8 }) json = web.DownloadString(url);
                // Offers are taken in server order; the first whose id is not in SeenPromos wins.
                var offer = new JavaScriptSerializer().Deserialize<List<Promo>>(json).FirstOrDefault(o => !prefs.SeenPromos.Contains(o.id));
                string now = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                // The check time is recorded even when no new offer came.
                prefs.LastPromoUtc = now;
                if (offer != null)
                {
                    prefs.SeenPromos.Add(offer.id);
                    prefs.PromoShown[offer.id.ToString(CultureInfo.InvariantCulture)] = now;
                }
                // Copies just the three promo fields onto freshly loaded prefs, so other saved
                // changes survive, while the caller's prefs object is updated in memory as well.
                Change(p => { p.LastPromoUtc = prefs.LastPromoUtc; p.SeenPromos = prefs.SeenPromos; p.PromoShown = prefs.PromoShown; });
                if (offer == null) return null;
                return new AssistantMessage { Text = offer.text, Button = offer.button ?? "Open", OnButton = () => OpenUrl(offer.url) };
            }
            catch (Exception ex)
            {
                // On any failure nothing is saved, so LastPromoUtc keeps its earlier value.
                AppPaths.Log("promo: " + ex.Message);
                return null;
            }
        }

        /// <summary>How long a bubble stays; null = until it is closed.</summary>
        public static TimeSpan? BubbleTime(AssistantPrefs prefs, AssistantMessage m)
        {
            // Sticky messages or the KeepBubbles pref keep the bubble until it is closed.
            if (m.Sticky || prefs.KeepBubbles) return null;
            // User seconds if positive, else the first settings option, else 0, which becomes 15:
            // BubbleSeconds 0 with options [10, 20] gives 10 seconds.
            int seconds = prefs.BubbleSeconds > 0 ? prefs.BubbleSeconds : AppState.Settings?.BubbleSecondOptions?.FirstOrDefault() ?? 0;
            return TimeSpan.FromSeconds(seconds > 0 ? seconds : DefaultBubbleSeconds);
        }

        /// <summary>An editable copy of the user's reminder tags, else the default ones.</summary>
        public static List<string> Tags(AssistantPrefs prefs)
        {
            // Returns a new list, so edits to it change neither the prefs nor the settings list.
            return new List<string>(prefs.ReminderTags ?? AppState.Settings?.ReminderTags?.ToList() ?? new List<string>());
        }

        /// <summary>The reminder's words from the chosen tag and the typed text; "" when both are empty.</summary>
        public static string ReminderText(string tag, string text)
        {
            // Tag " Work " and text "call" give "Work, call"; a null tag with "call" gives "call".
            return string.Join(", ", new[] { tag, text }.Select(s => (s ?? "").Trim()).Where(s => s != ""));
        }
    }
}
