/*
 * A horizontal picker that edits a time of day as a TimeSpan through three combo boxes: hour 1–12,
 * minute in 5-minute steps, and AM/PM. A selection change in any box raises Changed. Value
 * converts between the 12-hour selections and a 24-hour TimeSpan on each get and set, and seconds
 * are always zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MasterCleaner.Views
{
    // A 12-hour clock with only what a task needs: hour, 5-minute step, AM or PM.
    // Raw seconds never appear.
    public class TimePicker12 : StackPanel
    {
        public event EventHandler Changed;

        /// <summary>
        /// The hour items are "1" to "12", and the minute items are "00", "05" through "55".
        /// </summary>
        private readonly ComboBox hour = Box(Enumerable.Range(1, 12).Select(h => h.ToString()).ToArray(), 52);
        private readonly ComboBox minute = Box(
            Enumerable.Range(0, 12).Select(m => (m * 5).ToString("00")).ToArray(), 56);
        private readonly ComboBox ampm = Box(new[] { "AM", "PM" }, 60);

        public TimePicker12()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(hour);
            Children.Add(new TextBlock { Text = ":", Margin = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
            Children.Add(minute);
            ampm.Margin = new Thickness(6, 0, 0, 0);
            Children.Add(ampm);
            foreach (var box in new[] { hour, minute, ampm })
                box.SelectionChanged += (s, e) => { if (Changed != null) Changed(this, EventArgs.Empty); };
            Value = new TimeSpan(9, 0, 0);
        }

        private static ComboBox Box(string[] items, double width)
        {
            return new ComboBox { Width = width, Padding = new Thickness(6, 4, 4, 4), ItemsSource = items.ToList() };
        }

        public TimeSpan Value
        {
            get
            {
                // Taking the hour modulo 12 turns 12 into 0, so 12 AM gives 0 and 12 PM gives 12,
                // while 3 PM gives 3+12=15. With no selection, the hour falls back to 0.
                var h = int.Parse((string)hour.SelectedItem ?? "12") % 12;
                if ((string)ampm.SelectedItem == "PM") h += 12;
                return new TimeSpan(h, int.Parse((string)minute.SelectedItem ?? "00"), 0);
            }
            set
            {
                // A Hours value of 0 shows as 12 AM and 13 shows as 1 PM.
                int h = value.Hours % 12 == 0 ? 12 : value.Hours % 12;
                hour.SelectedItem = h.ToString();
                var m = value.Minutes.ToString("00");
                var minutes = (List<string>)minute.ItemsSource;
                // An off-grid minute such as "07" is added and sorted in place, and two-digit
                // padding keeps the string order numeric. Items.Refresh is needed because a plain
                // List raises no change notice.
                if (!minutes.Contains(m)) { minutes.Add(m); minutes.Sort(); minute.Items.Refresh(); }
                minute.SelectedItem = m;
                ampm.SelectedItem = value.Hours < 12 ? "AM" : "PM";
            }
        }
    }
}
