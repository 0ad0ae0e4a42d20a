/*
 * Checks HealthAdvisor.Due's daily cap and per-advice repeat gaps, and PrayerTimes against a known
 * timetable for Dhaka.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MasterCleaner.Services;
using Xunit;

namespace MasterCleaner.Tests
{
    public class AdvisorTests : ProgramTest
    {
        [Fact]
        public void Advice_keeps_to_the_most_a_day_and_its_repeat_days()
        {
            var day = new DateTime(2026, 12, 11, 10, 0, 0);
            var prefs = new AssistantPrefs();
            prefs.AdviceShown["disk"] = "2026-12-09";   // no rule: 3 days
            List<Advice> Found() => new[] { "ram", "disk", "cpu", "startup" }.Select(id => new Advice { Id = id }).ToList();
            List<string> Due(DateTime now) => HealthAdvisor.Due(prefs, Found(), now).Select(a => a.Id).ToList();

            // Four pieces of advice are found; disk was shown two days ago and is held back, and
            // the cap takes ram and cpu in found order.
            Assert.Equal(new[] { "ram", "cpu" }, Due(day));                  // at most 2 a day
            // Two hours later the day's two slots are used up, so nothing is due.
            Assert.Empty(Due(day.AddHours(2)));
            Assert.Equal(new[] { "ram", "disk" }, Due(day.AddDays(1)));      // settings: ram after 1 day; disk after 3
        }

        [Fact]
        public void Prayer_times_for_Dhaka_match_the_timetable()
        {
            // Dhaka, 21 June 2026: Fajr and Isha at 18°, Hanafi Asr, Dhuhr just past noon.
            var expected = new Dictionary<string, TimeSpan>
            {
                ["Fajr"] = new TimeSpan(3, 44, 0), ["Dhuhr"] = new TimeSpan(12, 2, 0), ["Asr"] = new TimeSpan(16, 41, 0),
                ["Maghrib"] = new TimeSpan(18, 48, 0), ["Isha"] = new TimeSpan(20, 16, 0),
            };
            // A two-minute tolerance absorbs rounding in the computed times.
            var times = PrayerTimes.For(new DateTime(2026, 6, 21), PrayerTimes.FindCity("Dhaka"));
            foreach (var name in PrayerTimes.Names)
                Assert.True(Math.Abs((times[name] - expected[name]).TotalMinutes) <= 2, name + " " + times[name]);
        }
    }
}
