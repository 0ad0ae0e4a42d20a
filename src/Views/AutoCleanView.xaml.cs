/*
 * Lets the user pick a cleaning interval and a minimum-junk threshold, then switch scheduled auto
 * cleaning on or off. The constructor seeds the two fields from the saved config and builds radio
 * buttons whose Checked handlers write back into those fields. The On and Off handlers run the
 * service call off the UI thread. ShowStatus then re-reads the config and checks the scheduled
 * task to refresh the display.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MasterCleaner.Services;

namespace MasterCleaner.Views
{
    public partial class AutoCleanView : UserControl
    {
        private int hours;
        private int junkMB;

        public AutoCleanView()
        {
            InitializeComponent();

            var cfg = AutoCleanService.Load();
            var opts = AppState.Settings;
            // A saved Hours of 0 or less counts as "no saved setup", so both choices fall back to
            // the first listed option.
            hours = cfg.Hours > 0 ? cfg.Hours : opts.AutoCleanHourOptions.First();
            junkMB = cfg.Hours > 0 ? cfg.MinJunkMB : opts.AutoCleanJunkOptionsMB.First();

            BuildChoices(HourPanel, opts.AutoCleanHourOptions, hours,
                h => h == 1 ? "1 hour" : h + " hours", v => hours = v);
            BuildChoices(JunkPanel, opts.AutoCleanJunkOptionsMB, junkMB,
                mb => mb == 0 ? "Always clean" : Format.Bytes((long)mb << 20), v => junkMB = v);

            ShowStatus();
        }

        private void BuildChoices(Panel panel, int[] options, int current,
            Func<int, string> label, Action<int> pick)
        {
            foreach (int v in options)
            {
                // Using the panel's name as GroupName keeps each panel's buttons mutually
                // exclusive but independent of the other panel.
                var rb = new RadioButton
                {
                    Content = label(v),
                    GroupName = panel.Name,
                    IsChecked = v == current,
                    Margin = new Thickness(0, 0, 18, 6),
                    Cursor = Cursors.Hand
                };
                rb.SetResourceReference(Control.ForegroundProperty, "TextBrush");
                rb.Checked += (s, e) => pick(v);
                panel.Children.Add(rb);
            }
        }

        private void ShowStatus()
        {
            var cfg = AutoCleanService.Load();
            // Shows ON only when the saved flag is set and the scheduled task actually exists.
            bool on = cfg.Enabled && ScheduledTasks.Exists(AutoCleanService.TaskName);
            StatusText.Text = on ? "ON · every " + cfg.Hours + (cfg.Hours == 1 ? " hour" : " hours") : "OFF";
            StatusPill.SetResourceReference(Border.BackgroundProperty, on ? "OkBrush" : "Text2Brush");
            OffButton.IsEnabled = on;
            OnButton.Content = on ? "Save changes" : "Turn on auto clean";

            DateTime last;
            // RoundtripKind keeps a stored UTC kind so ToLocalTime converts correctly; a null or
            // unparseable value takes the else branch.
            if (DateTime.TryParse(cfg.LastRunUtc, CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out last))
            {
                // Known result codes map to short phrases; any other code is shown verbatim.
                string what = cfg.LastResult == "cleaned" ? Format.Bytes(cfg.LastFreedBytes) + " freed"
                    : cfg.LastResult?.StartsWith("skipped: only") == true ? "nothing to clean"
                    : cfg.LastResult == "skipped: license" ? "license needed"
                    : cfg.LastResult;
                LastRunText.Text = "Last run: " + last.ToLocalTime().ToString("d MMM, h:mm tt") + " · " + what;
            }
            else
            {
                LastRunText.Text = on ? "Has not run yet." : "";
            }
        }

        private async void On_Click(object sender, RoutedEventArgs e)
        {
            // If the gate refuses, nothing is changed or saved.
            if (!Gate.CanClean()) return;

            // Disabled while TurnOn runs in the background, so it cannot start twice.
            OnButton.IsEnabled = false;
            bool ok = await Task.Run(() => AutoCleanService.TurnOn(hours, junkMB));
            ResultText.Text = ok ? "Auto clean চালু হয়েছে।" : "চালু করা যায়নি। আবার চেষ্টা করুন বা WhatsApp-এ যোগাযোগ করুন।";
            OnButton.IsEnabled = true;
            ShowStatus();
        }

        private async void Off_Click(object sender, RoutedEventArgs e)
        {
            // Unlike turning on, turning off is not gated.
            await Task.Run(AutoCleanService.TurnOff);
            ResultText.Text = "Auto clean বন্ধ করা হয়েছে।";
            ShowStatus();
        }
    }
}
