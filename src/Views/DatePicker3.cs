/*
 * Builds a date from three combo boxes: days 1–31, invariant-culture abbreviated month names, and
 * the current year through five years ahead. The constructor lays them out horizontally and sets
 * Value to today. The setter selects the matching string items. The getter parses them back, fills
 * in defaults for empty selections and clamps the day to the month's length.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace MasterCleaner.Views
{
    /// <summary>A day / month / year picker built from three combo boxes.</summary>
    public class DatePicker3 : StackPanel
    {
        private readonly ComboBox day = Box(Enumerable.Range(1, 31).Select(d => d.ToString()).ToArray(), 52);
        private readonly ComboBox month = Box(CultureInfo.InvariantCulture.DateTimeFormat
            .AbbreviatedMonthNames.Take(12).ToArray(), 66);
        private readonly ComboBox year = Box(Enumerable.Range(DateTime.Today.Year, YearsAhead + 1)
            .Select(y => y.ToString()).ToArray(), 70);

        /// <summary>
        /// The year list holds YearsAhead + 1 entries: this year and the five after it.
        /// </summary>
        private const int YearsAhead = 5;

        public DatePicker3()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(day);
            month.Margin = new System.Windows.Thickness(4, 0, 0, 0);
            Children.Add(month);
            year.Margin = new System.Windows.Thickness(4, 0, 0, 0);
            Children.Add(year);
            Value = DateTime.Today;
        }

        private static ComboBox Box(string[] items, double width) => new ComboBox
        {
            Width = width,
            Padding = new System.Windows.Thickness(6, 4, 4, 4),
            ItemsSource = items.ToList()
        };

        public DateTime Value
        {
            get
            {
                // If no year is selected, the current year is used.
                int y = int.Parse((string)year.SelectedItem ?? DateTime.Today.Year.ToString());
                // With no selection, SelectedIndex is -1, which becomes 0 here, so the month falls
                // back to January.
                int m = Math.Max(0, month.SelectedIndex) + 1;
                // Clamps the day to the month's length; for example, day 31 with February in a
                // non-leap year gives 28, so the DateTime constructor does not throw.
                int d = Math.Min(int.Parse((string)day.SelectedItem ?? "1"), DateTime.DaysInMonth(y, m));
                return new DateTime(y, m, d);
            }
            set
            {
                // The items are unpadded strings, so the day and year are matched by their plain
                // ToString text.
                day.SelectedItem = value.Day.ToString();
                month.SelectedIndex = value.Month - 1;
                year.SelectedItem = value.Year.ToString();
            }
        }
    }
}
