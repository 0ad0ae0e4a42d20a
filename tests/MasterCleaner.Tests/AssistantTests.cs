/*
 * Tests AssistantService's timing: DueReminders for meals, prayers and plain reminders; DueTasks
 * for urgent and emergency reminders, their repeat gaps and the away flag; the rules for prayer
 * reminder times; and NextPromo's one-time offers. Each test builds AssistantPrefs on the fixed
 * Day. The fired set or shown map is shared between calls, so later calls show what is not
 * replayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MasterCleaner.Services;
using Xunit;

namespace MasterCleaner.Tests
{
    public class AssistantTests : ProgramTest
    {
        static readonly DateTime Day = new DateTime(2026, 12, 11);

        /// <summary>
        /// The text is a fixed prefix plus the id, so assertions can match it.
        /// </summary>
        static CustomReminder Reminder(string id, string time, string priority = "normal", string date = null, string doneOn = null)
        {
            return new CustomReminder { Id = id, Time = time, Text = "কাজ " + id, Priority = priority, Date = date, DoneOn = doneOn };
        }

        static List<string> Due(AssistantPrefs prefs, string time, HashSet<string> fired)
        {
            return AssistantService.DueReminders(prefs, Day + TimeSpan.Parse(time), fired).Select(m => m.Text).ToList();
        }

        [Fact]
        public void Reminders_and_tasks_come_when_their_time_comes()
        {
            // Breakfast at 08:30 is the only meal inside the tested hours.
            var prefs = new AssistantPrefs { Breakfast = "08:30", Lunch = "14:00" };
            prefs.Reminders.Add(Reminder("call", "09:00"));
            prefs.Reminders.Add(Reminder("bill", "09:00", "urgent"));
            var fired = new HashSet<string>();

            // At 08:31 only the breakfast message is due; the 09:00 reminders are not yet.
            Assert.Contains("নাস্তা", Assert.Single(Due(prefs, "08:31", fired)));
            // Two minutes later nothing is due, because the shared fired set already holds
            // breakfast.
            Assert.Empty(Due(prefs, "08:33", fired));
            // Only the normal "call" appears; the urgent "bill" comes through DueTasks instead.
            Assert.Equal(new[] { "কাজ call" }, Due(prefs, "09:01", fired));
            Assert.Contains("যোহর", Assert.Single(Due(prefs, "13:31", fired)));   // settings: Dhuhr at 13:30

            string done = null;
            // 9.1 hours is 09:06; the callback records which task's button was pressed.
            var task = Assert.Single(AssistantService.DueTasks(prefs, Day.AddHours(9.1), fired, new Dictionary<string, DateTime>(), false, id => done = id));
            Assert.Contains("কাজ bill", task.Text);
            Assert.True(task.Sticky && task.Alert);
            Assert.Equal("bill", task.Key);
            task.OnButton();
            Assert.Equal("bill", done);
        }

        [Fact]
        public void A_reminder_of_another_day_or_marked_done_is_not_due_and_a_late_start_does_not_replay()
        {
            var prefs = new AssistantPrefs { Prayer = false, Meals = false };
            prefs.Reminders.Add(Reminder("tomorrow", "10:00", date: "2026-12-12"));
            prefs.Reminders.Add(Reminder("done", "10:00", doneOn: "2026-12-11"));
            prefs.Reminders.Add(Reminder("today", "10:00", date: "2026-12-11"));

            // With a fresh set at 10:30, even "today" is not due; only at 10:00 does it come, and
            // the others never do.
            Assert.Empty(Due(prefs, "10:30", new HashSet<string>()));
            Assert.Equal(new[] { "কাজ today" }, Due(prefs, "10:00", new HashSet<string>()));
        }

        [Fact]
        public void An_urgent_task_repeats_after_its_interval_and_only_emergencies_come_while_hidden()
        {
            var prefs = new AssistantPrefs();
            prefs.Reminders.Add(Reminder("urgent", "09:00", "urgent"));
            prefs.Reminders.Add(Reminder("emergency", "09:00", "emergency"));
            var shown = new Dictionary<string, DateTime>();
            List<string> Tasks(string time, bool away) =>
                AssistantService.DueTasks(prefs, Day + TimeSpan.Parse(time), new HashSet<string>(), shown, away, id => { }).Select(m => m.Key).ToList();

            Assert.Empty(Tasks("08:59", false));
            // While away only the emergency shows; the shown map now holds both times.
            Assert.Equal(new[] { "emergency" }, Tasks("09:01", true));
            Assert.Equal(new[] { "urgent" }, Tasks("09:02", false));
            // At 09:10 neither returns: eight minutes after urgent, nine after emergency.
            Assert.Empty(Tasks("09:10", false));
            Assert.Equal(new[] { "emergency" }, Tasks("09:12", false));
            // Urgent returns 30 minutes after 09:02, emergency 20 after 09:12.
            Assert.Equal(new[] { "urgent", "emergency" }, Tasks("09:32", false));
        }

        [Fact]
        public void A_prayer_is_reminded_at_the_settings_time_or_minutes_after_its_start_or_at_the_users_own_time()
        {
            var start = new TimeSpan(12, 0, 0);
            Assert.Equal(new TimeSpan(13, 30, 0), AssistantService.PrayerAuto("Dhuhr", start));
            // The same 12:00 start gives 13:30 for Dhuhr but 12:10 for Fajr.
            Assert.Equal(new TimeSpan(12, 10, 0), AssistantService.PrayerAuto("Fajr", start));
            AppState.Settings.PrayerReminders.Remove("Isha");
            Assert.Equal(start, AssistantService.PrayerAuto("Isha", start));

            var prefs = new AssistantPrefs();
            prefs.PrayerFixed["Fajr"] = "05:45";
            // A fixed time replaces the auto rule; Asr has none and gets 12:15.
            Assert.Equal(new TimeSpan(5, 45, 0), AssistantService.PrayerReminder(prefs, "Fajr", start));
            Assert.Equal(new TimeSpan(12, 15, 0), AssistantService.PrayerReminder(prefs, "Asr", start));
        }

        [Fact]
        public void Each_offer_is_given_once()
        {
            var prefs = AssistantService.Load();

            var first = AssistantService.NextPromo(prefs);
            var second = AssistantService.NextPromo(prefs);

            Assert.Contains("বার্ষিক লাইসেন্সে", first.Text);
            Assert.Contains("রিমোট চেকআপ", second.Text);
            Assert.Null(AssistantService.NextPromo(prefs));
            // Both offer ids are saved, so a fresh Load still knows they were given.
            Assert.Equal(new long[] { 1, 2 }, AssistantService.Load().SeenPromos);
        }
    }
}
