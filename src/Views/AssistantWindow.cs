/*
 * Shows an animated robot in the bottom-right corner of the work area that speaks queued messages
 * in a bubble and reacts to the user. A 30-second timer gathers due reminders, tasks, eye breaks,
 * license and promo notices, and health-check results into the queue. A 1-second timer handles
 * sleeping, waking and wandering. Enqueue, NextMessage and Say share `current` and `queue`, so one
 * bubble shows at a time and the bubble timer or its buttons move on to the next. Background work
 * runs through Task.Run and continues on the UI synchronization context. Two named wait handles
 * let another process ask for a prefs reload or a close, and closing shuts down the application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MasterCleaner.Services;

namespace MasterCleaner.Views
{
    /// <summary>The desktop robot - always on, walks the bottom edge, reminds the user, runs.</summary>
    public partial class AssistantWindow : Window
    {
        static readonly TimeSpan SleepAfterIdle = TimeSpan.FromMinutes(3);
        static readonly TimeSpan GreetBackAfterSleep = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Read from the system double-click setting in milliseconds; it is both the window for a
        /// second badge click and the delay before a single badge click opens the menu.
        /// </summary>
        static readonly TimeSpan DoubleClick = TimeSpan.FromMilliseconds(GetDoubleClickTime());   // robot + badge double-click speed
        [DllImport("user32.dll")] static extern uint GetDoubleClickTime();
        /// <summary>
        /// Walk takes distance / WalkSpeed * 30 steps with a 33 ms pause each, which comes to about
        /// this many pixels per second.
        /// </summary>
        const double WalkSpeed = 70;                               // pixels per second

        /// <summary>
        /// Schedule check: reminders, tasks, eye break, license, promo and checkup.
        /// </summary>
        readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Drives Live; the `busy` flag keeps its async runs from overlapping.
        /// </summary>
        readonly DispatcherTimer life = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Its interval is set per message in Say; when it fires, the bubble moves on.
        /// </summary>
        readonly DispatcherTimer bubbleTimer = new DispatcherTimer();
        readonly Queue<AssistantMessage> queue = new Queue<AssistantMessage>();
        /// <summary>
        /// Passed into DueTasks, DueReminders and LicenseReminder, which read and fill it; this
        /// window never inspects it.
        /// </summary>
        readonly HashSet<string> fired = new HashSet<string>();
        readonly Dictionary<string, DateTime> taskShown = new Dictionary<string, DateTime>();
        readonly Random rnd = new Random();

        AssistantPrefs prefs;
        RobotBase Robot;
        string robotDesign;
        /// <summary>
        /// Compared with AssistantService.PrefsChangedAt on each Tick; it is re-read after this
        /// window's own saves so those don't cause a reload.
        /// </summary>
        DateTime prefsStamp;
        /// <summary>
        /// Null means no bubble is showing; mood, sleep and walk decisions all test this.
        /// </summary>
        AssistantMessage current;
        DateTime sleptAt;
        DateTime nextWalk, nextCheckup;
        DateTime activeSince = DateTime.Now;
        /// <summary>
        /// Set an hour ahead by Hide; while it lies in the future, Tick only reappears when a task
        /// is due.
        /// </summary>
        DateTime hiddenUntil = DateTime.MinValue;
        Point dragStart;
        /// <summary>
        /// `walking` is cleared from outside to stop the Walk loop early; `checking` and `cleaning`
        /// block overlapping runs; `closed` stops late reload signals from acting.
        /// </summary>
        bool sleeping, walking, busy, checking, cleaning, closed;
        /// <summary>
        /// menuTimer is created on the first badge tap; badgeDoubleClicked makes the mouse-up that
        /// follows a handled double click do nothing.
        /// </summary>
        DispatcherTimer menuTimer; bool badgeDoubleClicked; DateTime lastBadgeClick = DateTime.MinValue;
        DateTime nextPromoCheck = DateTime.MinValue;

        public AssistantWindow()
        {
            // Prefs must be loaded before UseDesign, because the robot design comes from them.
            InitializeComponent();
            prefs = AssistantService.Load();
            prefsStamp = AssistantService.PrefsChangedAt;
            UseDesign(prefs.RobotDesign);
            nextWalk = DateTime.Now.AddMinutes(2);
            // First walk in two minutes; the first checkup uses FirstCheckMinutes, taken from
            // default AdvisorRules when there are no settings.
            nextCheckup = DateTime.Now.AddMinutes((AppState.Settings?.Advisor ?? new AdvisorRules()).FirstCheckMinutes);

            Loaded += (s, e) =>
            {
                // Placement runs on Loaded, because ActualWidth and ActualHeight are only known
                // once the window is laid out.
                PlaceBottomRight();
                Robot.Wave();
                Say(new AssistantMessage { Text = AssistantService.Greeting(), VoiceId = AssistantService.GreetingVoice() });
            };
            timer.Tick += (s, e) => Tick();
            timer.Start();
            life.Tick += async (s, e) => await Live();
            life.Start();

            bubbleTimer.Tick += (s, e) => { bubbleTimer.Stop(); NextMessage(); };
            // Hover only brightens an idle robot and returns it to Idle when no message is
            // showing, so talk, alert and sleep moods are left alone.
            RobotHost.MouseEnter += (s, e) => { if (!sleeping && !walking && Robot.Mood == RobotMood.Idle) Robot.SetMood(RobotMood.Happy); };
            RobotHost.MouseLeave += (s, e) => { if (!sleeping && Robot.Mood == RobotMood.Happy && current == null) Robot.SetMood(RobotMood.Idle); };

            ListenForExit();
            ListenForReload();
        }

        void UseDesign(string design)
        {
            // Swapping the control drops the old robot's mood, so sleep or the current message's
            // mood is set again on the new one.
            robotDesign = design;
            Robot = RobotBase.Create(design);
            RobotHost.Content = Robot;
            if (sleeping) Robot.SetMood(RobotMood.Sleep);
            else if (current != null) Robot.SetMood(current.Alert ? RobotMood.Alert : RobotMood.Talk);
        }

        /// <summary>Picks up new settings (voice, robot, schedule) from the main app.</summary>
        bool ReloadPrefs()
        {
            // A reload queued by the listener thread can run after the window has closed. The
            // return value tells Tick whether to go on: it is false when the window is closed or
            // the assistant is disabled.
            if (closed) return false;
            prefs = AssistantService.Load();
            prefsStamp = AssistantService.PrefsChangedAt;
            if (!prefs.Enabled) { Close(); return false; }
            if (prefs.RobotDesign != robotDesign) { UseDesign(prefs.RobotDesign); Robot.Wave(); }
            return true;
        }

        /// <summary>Instant messages from the main app - no waiting for the timer.</summary>
        void ListenForReload()
        {
            // Auto-reset named event: each signal releases one WaitOne, so the loop keeps
            // listening for the whole life of the process.
            var ev = new EventWaitHandle(false, EventResetMode.AutoReset, AssistantService.ReloadEvent);
            // BeginInvoke moves the reload onto the UI thread; wrapping it in Func<bool> only
            // matches the method's signature, and the result is ignored.
            Task.Run(() => { while (ev.WaitOne()) Dispatcher.BeginInvoke(new Func<bool>(ReloadPrefs)); });
        }

        void PlaceBottomRight()
        {
            var area = SystemParameters.WorkArea;
            // 16 px margin from the right edge and 4 px from the bottom.
            Left = area.Right - ActualWidth - 16;
            Top = area.Bottom - ActualHeight - 4;
            // Keeps the window anchored at the bottom-right. For example, if the bubble adds 120
            // px of height, Top moves up 120 px so the bottom edge stays put.
            SizeChanged += (s, e) =>
            {
                if (e.HeightChanged) Top -= e.NewSize.Height - e.PreviousSize.Height;   // grow upwards
                if (e.WidthChanged) Left -= e.NewSize.Width - e.PreviousSize.Width;     // keep width on-screen
            };
        }

        /// <summary>Lets the main app shut us down when user turns the assistant off.</summary>
        void ListenForExit()
        {
            var ev = new EventWaitHandle(false, EventResetMode.AutoReset, AssistantService.ExitEvent);
            // Waits once, then closes on the UI thread through Dispatcher.Invoke.
            Task.Run(() => { ev.WaitOne(); Dispatcher.Invoke(Close); });
            // Closing the robot window ends the whole application, not just this window.
            Closed += (s, e) => { closed = true; timer.Stop(); life.Stop(); Application.Current.Shutdown(); };
        }

        // ---- the clock ------------------------------------------------------------

        void Tick()
        {
            DateTime now = DateTime.Now;
            // A changed stamp means prefs were saved elsewhere; when ReloadPrefs returns false the
            // window is closing, so nothing else runs.
            if (AssistantService.PrefsChangedAt != prefsStamp && !ReloadPrefs()) return;

            bool away = now < hiddenUntil;
            // DueTasks is told whether the robot is hidden and gets MarkDone as a callback for
            // tasks it marks finished.
            List<AssistantMessage> due = AssistantService.DueTasks(prefs, now, fired, taskShown, away,
                delegate(string id) { MarkDone(id); }).ToList();
            if (away)
            {
                // While hidden, only a due task brings the robot back early; it also ends the hide
                // period.
                if (due.Count == 0) return;
                hiddenUntil = DateTime.MinValue;
            }
            if (Visibility != Visibility.Visible) Show();

            // Reminders are queued before tasks; Enqueue drops duplicates by Key.
            foreach (AssistantMessage m in AssistantService.DueReminders(prefs, now, fired)) Enqueue(m);
            foreach (AssistantMessage m in due) Enqueue(m);

            // a little rest for eyes after a while at the screen.
            if (AssistantService.IdleTime() > TimeSpan.FromMinutes(5)) activeSince = now;
            else if (prefs.EyeBreak && prefs.EyeBreakMinutes > 0 && now - activeSince >= TimeSpan.FromMinutes(prefs.EyeBreakMinutes))
            {
                // More than 5 idle minutes restarts the count. For example, with EyeBreakMinutes
                // 20 and activity from 10:00, the first tick at 10:20 or later queues the break
                // and restarts the count from then.
                activeSince = now;
                Enqueue(new AssistantMessage { Text = "অনেকক্ষণ ধরে স্ক্রিনে তাকিয়ে আছেন। ২০ সেকেন্ড দূরে কিছু দেখুন, একটু হেঁটে আসুন। চোখ ভালো থাকবে।", VoiceId = "eye_break" });
            }

            // The license reminder waits until the process has run for over a minute.
            if (now - Process.GetCurrentProcess().StartTime > TimeSpan.FromMinutes(1))
            {
                AssistantMessage lic = AssistantService.LicenseReminder(now, fired);
                if (lic != null) Enqueue(lic);
            }

            // A promo check needs more than two minutes since activeSince was last reset.
            if (now >= nextPromoCheck && now - activeSince > TimeSpan.FromMinutes(2))
            {
                int h = AppState.Settings?.PromoCheckHours ?? 0;
                // A PromoCheckHours of zero or less, or no settings, pushes the next check to
                // MaxValue, so the check runs once per process.
                nextPromoCheck = h > 0 ? now.AddHours(h) : DateTime.MaxValue;
                Task.Run(() => AssistantService.NextPromo(prefs)).ContinueWith(t =>
                {
                    if (t.Result == null) return;
                    // Taking the stamp again here means any PrefsChangedAt change up to this point
                    // won't trigger a reload on the next Tick.
                    prefsStamp = AssistantService.PrefsChangedAt;
                    t.Result.VoiceId = "offer_new";
                    Enqueue(t.Result);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            if (prefs.Advisor && !checking && now >= nextCheckup) Checkup(false);
        }

        void Checkup(bool all)
        {
            // nextCheckup moves forward before the work starts, at least one hour ahead;
            // CheckEveryHours 0 gives one hour.
            checking = true;
            nextCheckup = DateTime.Now.AddHours(Math.Max(1, (AppState.Settings?.Advisor ?? new AdvisorRules()).CheckEveryHours));
            Task.Run(() => HealthAdvisor.CheckAll()).ContinueWith(t =>
            {
                checking = false;
                if (t.IsFaulted) AppPaths.Log("checkup: " + t.Exception.GetBaseException().Message);
                // A faulted or cancelled check is logged and treated as finding nothing.
                List<Advice> found = t.Status == TaskStatus.RanToCompletion ? t.Result : new List<Advice>();
                // A menu checkup (all) reports every finding and a summary. A scheduled one
                // reports only what HealthAdvisor.Due lets through, and saves prefs when there is
                // something to tell, then restamps so the save isn't read as an outside change.
                List<Advice> toTell = all ? found : HealthAdvisor.Due(prefs, found, DateTime.Now);
                if (!all && toTell.Count > 0) { AssistantService.Save(prefs); prefsStamp = AssistantService.PrefsChangedAt; }
                if (all && t.IsFaulted)
                    Enqueue(new AssistantMessage { Alert = true, Text = "পিসি পরীক্ষা করতে গিয়ে সমস্যা হয়েছে। একটু পরে আবার চেষ্টা করুন।" });
                else if (all && found.Count == 0)
                {
                    Robot.Wave();
                    Enqueue(new AssistantMessage { Text = "পুরো পিসি দেখলাম, কোনো সমস্যা পাইনি। আপনার পিসি ভালো আছে!", VoiceId = "checkup_ok" });
                }
                foreach (Advice a in toTell) Enqueue(ToMessage(a));
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        void MarkDone(string id)
        {
            // The invariant yyyy-MM-dd day is written through AssistantService and also into the
            // in-memory prefs, so the current prefs match without a reload.
            string day = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            AssistantService.SetDone(id, day);
            foreach (CustomReminder r in prefs.Reminders.Where(r => r.Id == id)) r.DoneOn = day;
        }

        AssistantMessage ToMessage(Advice a)
        {
            // An unknown action leaves no callback, and then the button text is dropped too, so no
            // button appears without something to do.
            Action act = null;
            switch (a.Action)
            {
                case "whatsapp": act = delegate { AssistantService.OpenUrl(HealthAdvisor.WhatsAppLink(a.WhatsAppText)); }; break;
                case "clean": act = delegate { MenuClean_Click(null, null); }; break;
                case "app": act = delegate { MenuOpen_Click(null, null); }; break;
            }
            return new AssistantMessage { Text = a.Text, VoiceId = a.VoiceId, Alert = a.Alert,
                Button = act == null ? null : a.Button, OnButton = act };
        }

        /// <summary>Behaviour between the timed jobs: sleep when idle, wake up, wander.</summary>
        async Task Live()
        {
            // Skipped while a previous run is still awaiting (yawn, wake delay or walk) or the
            // window is hidden.
            if (busy || Visibility != Visibility.Visible) return;
            TimeSpan idle = AssistantService.IdleTime();
            busy = true;
            try
            {
                // Falls asleep after 3 idle minutes, but only with no message showing and no walk
                // under way.
                if (!sleeping && idle > SleepAfterIdle && current == null && !walking)
                {
                    VoiceService.Sfx(prefs, "sfx_yawn");
                    await Robot.Yawn();                            // sleepy yawn first...
                    Robot.SetMood(RobotMood.Sleep);
                    sleeping = true; sleptAt = DateTime.Now;       // ...then dozes off
                    VoiceService.Sfx(prefs, "sfx_snore");
                }
                else if (sleeping && idle < TimeSpan.FromSeconds(2))
                {
                    sleeping = false;
                    Robot.SetMood(RobotMood.Happy);
                    Robot.Wave();
                    if (DateTime.Now - sleptAt > GreetBackAfterSleep)
                        Say(new AssistantMessage { Text = "এই তো আপনি ফিরে এসেছেন! আমি এতক্ষণ পিসি পাহারা দিচ্ছিলাম।", VoiceId = "greet_back" });
                    await Task.Delay(1500);
                    if (current == null) Robot.SetMood(RobotMood.Idle);
                }
                else if (!sleeping && current == null && !walking && DateTime.Now > nextWalk && idle < SleepAfterIdle)
                {
                    // rnd.Next(6) gives 0 to 5, so the next walk comes 4 to 9 minutes later.
                    nextWalk = DateTime.Now.AddMinutes(4 + rnd.Next(6));
                    await Walk();
                }
            }
            finally { busy = false; }
        }

        async Task Walk()
        {
            var area = SystemParameters.WorkArea;
            double minX = area.Left + 20, maxX = area.Right - ActualWidth - 16;
            // A work area narrower than 100 px of travel gives no walk.
            if (maxX - minX < 100) return;
            // The target is 60 to 319 px left of the right edge. If that is within 40 px of where
            // the robot stands, it heads to the right edge instead.
            double target = Math.Max(minX, Math.Min(maxX, maxX - rnd.Next(60, 320)));
            if (Math.Abs(target - Left) < 40) target = maxX;
            bool goingLeft = target < Left;
            walking = true;
            Robot.StartWalking(goingLeft);
            // For example, Left 1800 and target 1600 give 200 / 70 * 30 = 85 steps of about -2.35
            // px, taking close to 3 seconds.
            int steps = (int)(Math.Abs(target - Left) / WalkSpeed * 30);
            double dx = (target - Left) / Math.Max(1, steps);
            // The loop stops early once `walking` is cleared by Say or a mouse press.
            for (int i = 0; i < steps && walking; i++)
            {
                Left += dx;
                if (i % 8 == 0) VoiceService.Sfx(prefs, "sfx_step");
                await Task.Delay(33);
            }
            Robot.StopWalking();
            walking = false;
        }

        // ---- speech ---------------------------------------------------------------

        void Enqueue(AssistantMessage m)
        {
            // Keyed messages are dropped if the same key is showing or already waiting; messages
            // with a null Key are always queued.
            if (m.Key != null && (current?.Key == m.Key || queue.Any(q => q.Key == m.Key))) return;
            queue.Enqueue(m);
            // Only starts speaking when idle; otherwise the bubble timer or a button gets to it.
            if (current == null) NextMessage();
        }

        void NextMessage()
        {
            current = null;
            Bubble.Visibility = Visibility.Collapsed;
            if (queue.Count > 0) Say(queue.Dequeue());
            else if (!sleeping) Robot.SetMood(RobotMood.Idle);
        }

        void Say(AssistantMessage m)
        {
            // A sticky message that is pushed aside goes to the back of the queue, so it comes
            // back after the new one.
            if (current != null && current.Sticky && current != m && !queue.Contains(current)) queue.Enqueue(current);
            current = m;
            if (walking) walking = false;
            if (sleeping) { sleeping = false; }                // something to say wakes the robot

            BubbleText.Text = m.Text;
            ActionButton.Visibility = m.Button != null ? Visibility.Visible : Visibility.Collapsed;
            ActionButton.Content = m.Button;
            Bubble.Visibility = Visibility.Visible;
            bubbleTimer.Stop();
            // A null time leaves the bubble up until the user closes it or presses its button.
            TimeSpan? t = AssistantService.BubbleTime(prefs, m);
            if (t.HasValue) { bubbleTimer.Interval = t.Value; bubbleTimer.Start(); }

            Robot.SetMood(m.Alert ? RobotMood.Alert : RobotMood.Talk);
            // When no voice clip plays, a short alert or notify sound is used instead.
            if (!VoiceService.Say(prefs, m.VoiceId))
                VoiceService.Sfx(prefs, m.Alert ? "sfx_alert" : "sfx_notify");
            // Mouth movement lasts 1 s plus 1 s per 25 characters, capped at 6 s; a 100-character
            // text gives 5 s.
            Robot.Talk(TimeSpan.FromSeconds(Math.Min(6.0, 1 + m.Text.Length / 25.0)));
        }

        /// <summary>
        /// The callback is read before current is cleared. If it says something itself, current is
        /// no longer null, so NextMessage is skipped and the new bubble stays.
        /// </summary>
        void Action_Click(object sender, RoutedEventArgs e) { Action act = current?.OnButton; bubbleTimer.Stop(); current = null; act?.Invoke(); if (current == null) NextMessage(); }
        void CloseBubble_Click(object sender, RoutedEventArgs e) { bubbleTimer.Stop(); NextMessage(); }

        // ---- clicking the robot ----------------------------------------------------

        void Robot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            walking = false;
            // A badge double click is either a native ClickCount of 2 or a press within
            // DoubleClick of the last badge tap's mouse-up.
            if (Robot.IsOnBadge(e) && (e.ClickCount == 2 || DateTime.Now - lastBadgeClick < DoubleClick))
            {                                                  // two quick clicks on the badge = clean up now
                // Stops the pending single-tap menu, so only the cleanup runs.
                menuTimer?.Stop();
                lastBadgeClick = DateTime.MinValue;
                badgeDoubleClicked = true;
                MenuClean_Click(null, null);
                return;
            }
            dragStart = new Point(Left, Top);
            // DragMove throws InvalidOperationException when the left button is not down; that
            // case is ignored.
            try { DragMove(); } catch (InvalidOperationException) { }
        }

        void Robot_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (badgeDoubleClicked) { badgeDoubleClicked = false; return; }
            // Moving less than 3 px counts as a tap rather than a drag.
            bool tapped = Math.Abs(Left - dragStart.X) < 3 && Math.Abs(Top - dragStart.Y) < 3;
            if (tapped)
            {
                if (Robot.IsOnBadge(e))
                {                                              // wait: a second click may follow
                    // Opening the menu waits one double-click interval so a second badge click can
                    // cancel it and clean instead.
                    lastBadgeClick = DateTime.Now;
                    if (menuTimer == null)
                    {
                        menuTimer = new DispatcherTimer { Interval = DoubleClick };
                        menuTimer.Tick += (s, a) => { menuTimer.Stop(); OpenMenu(); };
                    }
                    menuTimer.Start();
                }
                else OpenMenu();
            }
            // Any click or drag puts off the next walk by five minutes.
            nextWalk = DateTime.Now.AddMinutes(5);
        }

        void OpenMenu()
        {
            if (sleeping) { sleeping = false; Robot.SetMood(RobotMood.Happy); VoiceService.Say(prefs, "wake_up"); }
            RobotHost.ContextMenu.PlacementTarget = RobotHost;
            RobotHost.ContextMenu.IsOpen = true;
        }

        async void MenuClean_Click(object sender, RoutedEventArgs e)
        {
            // Without a usable license, the user gets the buy message and no cleaning.
            if (!AppState.License.CanUse)
            {
                Say(new AssistantMessage { Alert = true, VoiceId = "trial_ended", Text = "আপনার ফ্রি ট্রায়াল শেষ। লাইসেন্স নিলে আমি আবার পিসি পরিষ্কার করে দিতে পারব।",
                    Button = "Buy a license", OnButton = delegate { AssistantService.OpenUrl(AppState.License.BuyLink); } });
                return;
            }
            // Extra triggers are ignored while a clean is running.
            if (cleaning) return;
            cleaning = true;
            try
            {
                Say(new AssistantMessage { Text = "পরিষ্কার করছি, একটু অপেক্ষা করুন...", VoiceId = "clean_start" });
                Robot.StartSpinning();
                VoiceService.Sfx(prefs, "sfx_spin");
                // Cleans every default-on target except the recycle bin and the
                // stop-update-service target, off the UI thread, and adds up the freed bytes.
                Task<long> clean = Task.Run(() => AppState.Targets
                    .Where(t => t.DefaultOn && !t.IsRecycleBin && !t.StopUpdateService)
                    .Sum(t => t.Clean().Bytes));
                await Task.WhenAll(clean, Task.Delay(2500));   // spin for a moment even if it ends fast
                long freed = clean.Result;
                Robot.StopSpinning();
                VoiceService.Sfx(prefs, "sfx_success");
                Say(new AssistantMessage { Text = "হয়ে গেছে! " + Format.Bytes(freed) + " জায়গা খালি হয়েছে।", VoiceId = "clean_done" });
            }
            catch (Exception ex)
            {
                AppPaths.Log("assistant clean: " + ex.Message);
                Robot.StopSpinning();
                Say(new AssistantMessage { Alert = true, Text = "পরিষ্কার করতে গিয়ে সমস্যা হয়েছে। Master Cleaner খুলে আবার চেষ্টা করুন।" });
            }
            finally { cleaning = false; }
        }

        void MenuCheckup_Click(object sender, RoutedEventArgs e)
        {
            if (checking) return;
            Say(new AssistantMessage { Text = "আপনার পিসি পরীক্ষা করছি: Windows, Office, মেমোরি, ডিস্ক, সব দেখছি। একটু অপেক্ষা করুন...", VoiceId = "checkup_start" });
            Checkup(true);
        }

        void MenuOpen_Click(object sender, RoutedEventArgs e)
        {
            // Starts the entry assembly's executable as a new process to open the main app.
            try { Process.Start(Assembly.GetEntryAssembly().Location); }
            catch (Exception ex) { AppPaths.Log("open app: " + ex.Message); }
        }

        void MenuPrayer_Click(object sender, RoutedEventArgs e)
        {
            City city = PrayerTimes.FindCity(prefs.City);
            Dictionary<string, TimeSpan> times = PrayerTimes.For(DateTime.Today, city, 6);
            // NamesBn is matched to Names by index; each line shows the reminder time first and
            // then the time the prayer begins.
            IEnumerable<string> lines = PrayerTimes.Names.Select((n, i) =>
                PrayerTimes.NamesBn[i] + "  " + AssistantService.Time12(AssistantService.PrayerReminder(prefs, n, times[n])) + "  (ওয়াক্ত শুরু " + AssistantService.Time12(times[n]) + ")");
            Say(new AssistantMessage { Text = "আজকের নামাজের সময় (" + city.Name + "):\n" + string.Join("\n", lines) });
        }

        void MenuHide_Click(object sender, RoutedEventArgs e)
        {
            VoiceService.Say(prefs, "hide");
            // Tick brings the robot back after an hour, or sooner if a task comes due.
            hiddenUntil = DateTime.Now.AddHours(1);
            Hide();
        }

        async void MenuOff_Click(object sender, RoutedEventArgs e)
        {
            // Waits 3.5 s only when the goodbye voice actually plays, so the clip isn't cut off.
            if (VoiceService.Say(prefs, "goodbye")) await Task.Delay(3500);
            AssistantService.TurnOff();
        }
    }
}
