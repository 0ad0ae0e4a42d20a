/*
 * This is the code-behind for the assistant settings page. The constructor loads one
 * AssistantPrefs object, builds the controls that are created in code (prayer rows, robot design
 * choices, eye-break and bubble radio buttons) and copies each saved value into its control.
 * Handlers then edit that shared prefs object. Collect copies control state back into it and takes
 * a few fields from storage so they are not overwritten, and Save_Click or On_Click persists the
 * result. Added or removed reminders stay in memory until saved, while design choices, tags and
 * done ticks are written to AssistantService as soon as they change.
 */
using MasterCleaner.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MasterCleaner.Views
{
    /// <summary>
    /// অ্যাসিস্ট্যান্ট পৃষ্ঠা: চালু/বন্ধ, আওয়াজ, রোবটের ডিজাইন, নামাজের সময়, খাবারের সময়,
    /// চোখের বিশ্রাম আর মনে করিয়ে দেওয়ার তালিকা।
    /// </summary>
    public partial class AssistantView : UserControl
    {
        /// <summary>
        /// The single in-memory copy that every handler reads and writes; it is loaded once when
        /// the view is created, and only Collect refreshes selected fields from storage afterwards.
        /// </summary>
        private readonly AssistantPrefs prefs = AssistantService.Load();

        /// <summary>
        /// Each entry is a code and display-name pair: the combo box shows element 1 and Collect
        /// stores element 0, so the array order links the selected index to the stored code.
        /// </summary>
        private static readonly string[][] VoiceLangs =
        {
            new[] {"bn", "বাংলা"}, new[] {"en", "English"}, new[] {"hi", "हिन्दी"},
        };

        /// <summary>ওয়াক্তের নাম-প্রতি: (চেকবক্স, নিজের সময় বাছাই পিকার, এখন কখন শুরু হচ্ছে)</summary>
        private readonly Dictionary<string, Tuple<CheckBox, TimePicker12, TextBlock>> prayerRows =
            new Dictionary<string, Tuple<CheckBox, TimePicker12, TextBlock>>();

        public AssistantView()
        {
            InitializeComponent();
            // ShowPrayerTimes returns without doing anything while prayerRows is empty, so the
            // rows are built here before any city is selected below.
            BuildPrayerRows();
            BuildDesigns();

            SoundCheck.IsChecked = prefs.SoundOn;
            VoiceCheck.IsChecked = prefs.VoiceOn;
            (prefs.VoiceGender == "male" ? MaleRadio : FemaleRadio).IsChecked = true;
            VoiceLangBox.ItemsSource = VoiceLangs.Select(l => l[1]).ToList();
            // FindIndex gives -1 for an unknown language code and Math.Max turns that into 0, so a
            // saved VoiceLang of "fr" selects the first entry, "bn".
            VoiceLangBox.SelectedIndex = Math.Max(0, Array.FindIndex(VoiceLangs, l => l[0] == prefs.VoiceLang));

            CityBox.ItemsSource = PrayerTimes.Cities;
            CityBox.SelectedItem = PrayerTimes.FindCity(prefs.City);
            PrayerCheck.IsChecked = prefs.Prayer;
            MealsCheck.IsChecked = prefs.Meals;
            // Time falls back to these defaults when the saved string does not parse, so an empty
            // Breakfast shows 08:30.
            BreakfastPicker.Value = Time(prefs.Breakfast, 8, 30);
            LunchPicker.Value = Time(prefs.Lunch, 13, 30);
            DinnerPicker.Value = Time(prefs.Dinner, 21, 0);

            EyeCheck.IsChecked = prefs.EyeBreak;
            AdvisorCheck.IsChecked = prefs.Advisor;
            // Each foreach iteration captures its own minutes value, so each radio button's
            // handler writes its own option. If no option equals the saved value, none starts
            // checked and prefs keeps the old number.
            foreach (int minutes in AppState.Settings.EyeBreakMinuteOptions)
            {
                var rb = new RadioButton
                {
                    Content = minutes + " min", GroupName = "eye", IsChecked = minutes == prefs.EyeBreakMinutes,
                    Margin = new Thickness(0, 0, 16, 0),
                };
                rb.SetResourceReference(ForegroundProperty, "TextBrush");
                rb.Checked += (s, e) => prefs.EyeBreakMinutes = minutes;
                EyePanel.Children.Add(rb);
            }

            // A null option list becomes an empty array, so the bubble panel is simply left empty;
            // otherwise this follows the same pattern as the eye-break buttons.
            foreach (int seconds in AppState.Settings.BubbleSecondOptions ?? new int[0])
            {
                var rb = new RadioButton
                {
                    Content = seconds + " sec", GroupName = "bubble", IsChecked = seconds == prefs.BubbleSeconds,
                    Margin = new Thickness(0, 0, 16, 0),
                };
                rb.SetResourceReference(ForegroundProperty, "TextBrush");
                rb.Checked += (s, e) => prefs.BubbleSeconds = seconds;
                BubblePanel.Children.Add(rb);
            }
            KeepBubbleCheck.IsChecked = prefs.KeepBubbles;
            // Called directly once so BubbleRow's enabled state matches the loaded checkbox before
            // any user change; the handler ignores its arguments, so passing null is fine.
            KeepBubble_Changed(null, null);

            // নতুন মনে করিয়ে দেওয়ার সময় (সময় বাছাই: ঘণ্টা/মিনিট)
            // শুধু সময়: প্রতিদিন এই সময় এলে বলবে। সময় + তারিখ: ভবিষ্যতের নির্দিষ্ট দিনে।
            // কী মনে করাবে: আগে যে ট্যাগগুলো লেখা হয়েছে, সেগুলো এখান থেকেই বেছে নেওয়া যায়।
            NewTimePicker.Value = new TimeSpan(21, 30, 0);
            // A one-day reminder defaults to tomorrow, so choosing "date" without changing
            // anything does not fail the past-time check in Add_Click.
            NewDatePicker.Value = DateTime.Today.AddDays(1);
            NewWhenBox.SelectedIndex = 0;
            NewPriorityBox.SelectedIndex = 0;
            ShowTags();
            ShowReminders();
            ShowStatus();
        }

        /// <summary>প্রতিটি রোবট ডিজাইনের একটা করে প্রিভিউ; একটায় ক্লিক করলেই সেটাই রোবট হয়ে যায়।</summary>
        private void BuildDesigns()
        {
            // Designs and DesignNames are read by the same index, so the two arrays must stay the
            // same length and order.
            for (int i = 0; i < RobotBase.Designs.Length; i++)
            {
                string code = RobotBase.Designs[i];
                var wrap = new StackPanel { Width = 120 };
                var art = new Viewbox { Height = 110, Child = RobotBase.Create(code) };
                wrap.Children.Add(art);
                wrap.Children.Add(new TextBlock { Text = RobotBase.DesignNames[i], HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 0) });
                var rb = new RadioButton
                {
                    GroupName = "design", Content = wrap, Margin = new Thickness(0, 0, 18, 6),
                    IsChecked = code == (prefs.RobotDesign ?? "buddy"),
                };
                rb.SetResourceReference(ForegroundProperty, "TextBrush");
                // Choosing a design saves it at once through SaveDesign, separately from the Save
                // button, and replaces the large preview.
                rb.Checked += (s, e) =>
                {
                    prefs.RobotDesign = code;
                    PreviewHost.Content = RobotBase.Create(code); // সঙ্গে সঙ্গে এখানেও দেখা যায়
                    AssistantService.SaveDesign(code);
                };
                DesignPanel.Children.Add(rb);
            }
            // The first preview uses prefs.RobotDesign exactly as stored, without the "buddy"
            // fallback used for the radio buttons.
            PreviewHost.Content = RobotBase.Create(prefs.RobotDesign);
        }

        private static TimeSpan Time(string s, int h, int m)
        {
            return AssistantService.TryTime(s, out TimeSpan t) ? t : new TimeSpan(h, m, 0);
        }

        /// <summary>সময় (ঘণ্টা:মিনিট) ফরম্যাট করে দেয়।</summary>
        private static string Hm(TimeSpan t) { return t.ToString("hh\\:mm"); }

        /// <summary>ওয়াক্ত-প্রতি সারি বানায়: ওয়াক্তের নাম + এখন কখন শুরু হচ্ছে + নিজের সময়ে বাছাই।</summary>
        private void BuildPrayerRows()
        {
            // n is both the grid row and the index into NamesBn. Columns 0 to 3 hold the name, the
            // computed start, the picker and the custom-time checkbox.
            for (int n = 0; n < PrayerTimes.Names.Length; n++)
            {
                string eng = PrayerTimes.Names[n];
                PrayerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var name = new TextBlock { Text = PrayerTimes.NamesBn[n] + " (" + eng + ")", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 6) };
                var current = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 6) };
                current.SetResourceReference(TextBlock.ForegroundProperty, "Text2Brush");
                var picker = new TimePicker12 { Margin = new Thickness(0, 0, 14, 6) };
                var fix = new CheckBox { Content = "নিজের সময়", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 6) };

                // A prayer counts as custom when its English name is a key in PrayerFixed.
                fix.IsChecked = prefs.PrayerFixed != null && prefs.PrayerFixed.ContainsKey(eng);
                picker.IsEnabled = fix.IsChecked == true; // নিজের সময় না দিলে শহর অনুযায়ী গণনা করা সময় ব্যবহার হয়।
                fix.Checked += (s, e) => picker.IsEnabled = true;
                // Unchecking sends the picker back to the computed time by running ShowPrayerTimes
                // again.
                fix.Unchecked += (s, e) => { picker.IsEnabled = false; ShowPrayerTimes(); };

                UIElement[] cells = { name, current, picker, fix };
                for (int c = 0; c < cells.Length; c++)
                {
                    Grid.SetRow(cells[c], n);
                    Grid.SetColumn(cells[c], c);
                    PrayerGrid.Children.Add(cells[c]);
                }
                // Rows are keyed by the English name, the same key used in PrayerFixed and in the
                // dictionary returned by PrayerTimes.For.
                prayerRows[eng] = Tuple.Create(fix, picker, current);
            }
        }

        /// <summary>বাছাই করা শহর অনুযায়ী প্রতিটি ওয়াক্তের সময় গণনা করে ফল দেখায়।</summary>
        private void ShowPrayerTimes()
        {
            // It needs both a City selection and built rows; otherwise nothing is updated.
            if (!(CityBox.SelectedItem is City city) || prayerRows.Count == 0) return;
            Dictionary<string, TimeSpan> times = PrayerTimes.For(DateTime.Today, city, 6);
            foreach (string n in PrayerTimes.Names)
            {
                var row = prayerRows[n];
                row.Item3.Text = "ওয়াক্ত শুরু " + AssistantService.Time12(times[n]);
                // Without a custom time, the picker follows AssistantService.PrayerAuto for the
                // computed start. With one, the saved value is placed only the first time, and the
                // picker's Tag marks that, so later city changes do not overwrite the user's
                // edits.
                if (row.Item1.IsChecked != true)
                {
                    row.Item2.Value = AssistantService.PrayerAuto(n, times[n]);
                }
                else if (prefs.PrayerFixed != null && prefs.PrayerFixed.TryGetValue(n, out string fix)
                         && AssistantService.TryTime(fix, out TimeSpan fixTime) && row.Item2.Tag == null)
                {
                    row.Item2.Value = fixTime; // নিজের সময় প্রথমবার লোড হলে সেটাই দেখাব
                    row.Item2.Tag = "loaded";  // পরবর্তী পরিবর্তন ব্যবহারকারীর — তাই ট্যাগ বসিয়ে রাখি
                }
            }
        }

        private void ShowStatus()
        {
            // The status re-reads storage rather than the in-memory prefs and needs both the
            // Enabled flag and the scheduled task named TaskName; if either is missing, it shows
            // OFF.
            bool on = AssistantService.Load().Enabled && ScheduledTasks.Exists(AssistantService.TaskName);
            StatusText.Text = on ? "ON" : "OFF";
            StatusPill.SetResourceReference(Border.BackgroundProperty, on ? "OkBrush" : "Text2Brush");
            OnButton.IsEnabled = !on;
            OffButton.IsEnabled = on;
        }

        private void ShowReminders()
        {
            // Resetting to null and then assigning a new sorted list makes the list rebuild from
            // the current prefs.Reminders. Dates are yyyy-MM-dd strings, so string ordering
            // matches date ordering, and daily reminders (null Date) come first.
            ReminderList.ItemsSource = null;
            // হওয়া সারিগুলো তালিকার নিচে নেমে যায়; বাকিগুলো তাদের তারিখ ও সময় অনুযায়ী সাজানো থাকে।
            ReminderList.ItemsSource = prefs.Reminders
                .OrderBy(r => r.IsDone).ThenBy(r => r.Date ?? "").ThenBy(r => r.Time).ToList();
        }

        // ---- ট্যাগের তালিকা (যে নামগুলো এখান থেকেই বেছে নেওয়া যায়) ----

        /// <summary>ট্যাগ বাছাইয়ের ঘরটা সাজায়।</summary>
        private void ShowTags()
        {
            // Replacing ItemsSource can clear the editable text, so it is saved here and put back
            // afterwards.
            string typed = NewTagBox.Text;
            NewTagBox.ItemsSource = AssistantService.Tags(prefs);
            NewTagBox.Text = typed; // তালিকা বদলানোর পরও যা লেখা ছিল তা হারাবে না
        }

        /// <summary>ট্যাগের তালিকা সেভ করে।</summary>
        private void SaveTags(List<string> tags)
        {
            // The in-memory prefs is updated too, so later AssistantService.Tags(prefs) calls see
            // the same list that was stored.
            prefs.ReminderTags = tags;
            AssistantService.SaveTags(tags);
            ShowTags();
        }

        private void RemoveTag_Click(object sender, RoutedEventArgs e)
        {
            var tags = AssistantService.Tags(prefs);
            // Each remove button carries its tag string in Tag.
            tags.Remove((string)((Button)sender).Tag);
            SaveTags(tags);
        }

        private void ResetTags_Click(object sender, RoutedEventArgs e)
        {
            SaveTags(null); // খালি তালিকা = আগের মতো করে দেওয়া
            SaveText.Text = "ট্যাগের তালিকা আগের মতো করা হয়েছে।";
        }

        /// <summary>বাবল রেখে দেওয়া চালু থাকলে সেকেন্ড বাছাইয়ের ঘর বন্ধ থাকে।</summary>
        private void KeepBubble_Changed(object sender, RoutedEventArgs e)
        {
            BubbleRow.IsEnabled = KeepBubbleCheck.IsChecked != true;
        }

        private void City_Changed(object sender, SelectionChangedEventArgs e) { ShowPrayerTimes(); }

        /// <summary>সব বাছাই ও সেট করা সময় পড়ে নেয়।</summary>
        private bool Collect()
        {
            // Comparing with "== true" turns an unset (null) checkbox state into false.
            prefs.SoundOn = SoundCheck.IsChecked == true;
            prefs.VoiceOn = VoiceCheck.IsChecked == true;
            prefs.VoiceGender = MaleRadio.IsChecked == true ? "male" : "female";
            // Math.Max guards the array index when nothing is selected (-1).
            prefs.VoiceLang = VoiceLangs[Math.Max(0, VoiceLangBox.SelectedIndex)][0];
            prefs.Prayer = PrayerCheck.IsChecked == true;
            // If no city is selected, the previously saved city name is kept.
            prefs.City = (CityBox.SelectedItem as City)?.Name ?? prefs.City;
            // PrayerFixed is rebuilt from scratch with only the checked rows, so unchecking a row
            // drops its saved custom time; values are stored as 24-hour hh:mm.
            prefs.PrayerFixed = prayerRows.Where(r => r.Value.Item1.IsChecked == true)
                                          .ToDictionary(r => r.Key, r => Hm(r.Value.Item2.Value));
            prefs.Meals = MealsCheck.IsChecked == true;
            prefs.Breakfast = Hm(BreakfastPicker.Value);
            prefs.Lunch = Hm(LunchPicker.Value);
            prefs.Dinner = Hm(DinnerPicker.Value);
            prefs.EyeBreak = EyeCheck.IsChecked == true;
            prefs.Advisor = AdvisorCheck.IsChecked == true;
            prefs.KeepBubbles = KeepBubbleCheck.IsChecked == true;
            // সেভ করা চালু/বন্ধ, পরামর্শ আর প্রোমোর অবস্থা যেমন ছিল তেমনই রেখে দিই।
            AssistantPrefs previous = AssistantService.Load();
            // These fields come from storage instead of the page, so saving here does not
            // overwrite the enabled flag or the advice and promo state kept by other code.
            prefs.Enabled = previous.Enabled;
            prefs.AdviceShown = previous.AdviceShown;
            prefs.SeenPromos = previous.SeenPromos;
            prefs.PromoShown = previous.PromoShown;
            prefs.LastPromoUtc = previous.LastPromoUtc;
            // কোন সারি হয়েছে ধরা হয়েছে, তা সেভ করা তালিকা থেকে নিয়ে নিই।
            foreach (var r in prefs.Reminders)
            {
                // Done state is matched by Id from storage, where SetDone writes it; reminders not
                // yet stored keep their own DoneOn.
                var old = previous.Reminders.FirstOrDefault(p => p.Id == r.Id);
                if (old != null) r.DoneOn = old.DoneOn;
            }
            return true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (!Collect()) return;
            // The settings are stored first, then NotifyChanged is called so listeners read the
            // new values.
            AssistantService.Save(prefs);
            AssistantService.NotifyChanged();
            SaveText.Text = "Saved";
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // ReminderText combines the chosen tag and the typed text; an empty result means there
            // is nothing to remind about.
            string tag = (NewTagBox.Text ?? "").Trim();
            string text = AssistantService.ReminderText(tag, NewTextBox.Text);
            if (text == "")
            {
                SaveText.Text = "একটা ট্যাগ বেছে নিন বা কী মনে করাবে লিখুন (যেমন: কল করতে হবে, রহিম ভাই)।";
                return;
            }
            // Index 1 means a single date; any other choice makes a daily reminder with a null
            // Date.
            bool oneDay = NewWhenBox.SelectedIndex == 1;
            // The picked date plus the picked time gives a full moment; at 10:00 today, a reminder
            // for today at 09:30 is rejected.
            if (oneDay && NewDatePicker.Value + NewTimePicker.Value <= DateTime.Now)
            {
                SaveText.Text = "এই তারিখ আর সময় পার হয়ে গেছে। সামনের কোনো তারিখ বা সময় দিন।";
                return;
            }
            prefs.Reminders.Add(new CustomReminder
            {
                Id = Guid.NewGuid().ToString("N"),
                Time = Hm(NewTimePicker.Value),
                Date = oneDay ? NewDatePicker.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : null,
                Text = text,
                Priority = (NewPriorityBox.SelectedItem as ComboBoxItem)?.Tag as string ?? "normal",
            });
            var tags = AssistantService.Tags(prefs);
            if (tag != "" && !tags.Contains(tag)) { tags.Add(tag); SaveTags(tags); } // নতুন ট্যাগ হলে তালিকাটা সেভ করে নিই
            NewTagBox.SelectedIndex = -1;
            NewTagBox.Text = "";
            NewTextBox.Text = "";
            ShowReminders();
            // The new reminder lives only in prefs.Reminders until Save settings or On stores it.
            SaveText.Text = "Click Save settings to keep it."; // ইচ্ছা করেই সেভ করতে হবে।
        }

        private void When_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The null check lets this handler run without error if it fires before NewDatePicker
            // is assigned.
            if (NewDatePicker != null) NewDatePicker.IsEnabled = NewWhenBox.SelectedIndex == 1;
        }

        /// <summary>টিক দিলে সেই সারিটা হয়েছে ধরে নেওয়া হয় — আজকের জন্য রোবট আর বলবে না।</summary>
        private void Done_Click(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            var row = (CustomReminder)box.Tag;
            // DoneOn holds today's date when ticked and null when unticked, and unlike adding or
            // removing, it is stored immediately through SetDone.
            row.DoneOn = box.IsChecked == true ? DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : null;
            AssistantService.SetDone(row.Id, row.DoneOn);
            ShowReminders();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Each remove button carries its CustomReminder in Tag; the removal stays in memory
            // until saved.
            prefs.Reminders.Remove((CustomReminder)((Button)sender).Tag);
            ShowReminders();
            SaveText.Text = "Click Save settings to keep it.";
        }

        private async void On_Click(object sender, RoutedEventArgs e)
        {
            // Current settings are collected and saved before TurnOn runs, so the assistant starts
            // with them. The button is disabled during the background call to prevent repeats, and
            // ShowStatus resets both buttons afterwards.
            if (!Collect()) return;
            AssistantService.Save(prefs);
            OnButton.IsEnabled = false;
            bool ok = await System.Threading.Tasks.Task.Run(() => AssistantService.TurnOn());
            ResultText.Text = ok ? "চালু হয়েছে। এখন থেকে পিসি চালু হলেই রোবট আসবে।" : "চালু করা যায়নি। আবার চেষ্টা করুন।";
            ShowStatus();
        }

        private async void Off_Click(object sender, RoutedEventArgs e)
        {
            // Turning off neither collects nor saves the page; unsaved edits stay only in memory.
            await System.Threading.Tasks.Task.Run(() => AssistantService.TurnOff());
            ResultText.Text = "বন্ধ করা হয়েছে।";
            ShowStatus();
        }
    }
}
