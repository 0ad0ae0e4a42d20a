/*
 * Shows a PC health summary from a ScanResult: a score ring, junk size, startup count, disk usage
 * and health, and a list of issues with action buttons. The scan is cached in AppState.LastScan,
 * and loading scans only when that cache is null. CleanNow passes the Gate license check and keeps
 * the old score. It then makes a restore point, cleans the DefaultOn targets, rescans, and shows a
 * before/after card. Gate is also used by CleanView before it cleans.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MasterCleaner.Services;

namespace MasterCleaner.Views
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (AppState.LastScan == null) await Scan();
            else Show(AppState.LastScan);
        }

        private async Task Scan()
        {
            Busy("Scanning your PC...");
            AppState.LastScan = await Task.Run(() => SystemScanner.Scan(AppState.Targets));
            Show(AppState.LastScan);
            Busy(null);
        }

        /// <summary>Cleans the default targets after a restore point, then scans again.</summary>
        public async Task CleanNow()
        {
            if (!Gate.CanClean()) return;

            // With no earlier scan, the "before" score shown on the result card is 0.
            int before = AppState.LastScan?.Score ?? 0;

            Busy("Creating a restore point...");
            await Task.Run(() => RestorePoint.Create("Master Cleaner - before cleaning"));

            Busy("Cleaning junk files...");
            var outcome = await Task.Run(() =>
            {
                var total = new CleanOutcome();
                // Cleans DefaultOn targets only, ignoring any Selected choices made on the clean
                // page.
                foreach (var t in AppState.Targets.Where(x => x.DefaultOn))
                {
                    var o = t.Clean();
                    total.Bytes += o.Bytes;
                    total.Files += o.Files;
                }
                return total;
            });
            AppPaths.Log($"clean: {outcome.Files} files, {outcome.Bytes} bytes");

            Busy("Checking your PC again...");
            // A fresh scan is stored, so the "after" score and every tile reflect the cleaned
            // state.
            AppState.LastScan = await Task.Run(() => SystemScanner.Scan(AppState.Targets));
            Show(AppState.LastScan);
            ShowResult(before, AppState.LastScan.Score, outcome);
            Busy(null);
        }

        private void ShowResult(int before, int after, CleanOutcome outcome)
        {
            BeforeText.Text = before.ToString();
            AfterText.Text = after.ToString();
            ResultDetail.Text = Format.Bytes(outcome.Bytes) + " freed  ·  " + outcome.Files.ToString("N0") + " files removed";
            ResultCard.Visibility = Visibility.Visible;
        }

        private void Show(ScanResult r)
        {
            ScoreText.Text = r.Score.ToString();
            // A score of 80 or more uses OkBrush, 60–79 uses AccentBrush, and below 60 uses
            // WarnBrush; for example, 72 gives AccentBrush. SetResourceReference looks the brush
            // up by key as a dynamic resource.
            string colorKey = r.Score >= 80 ? "OkBrush" : r.Score >= 60 ? "AccentBrush" : "WarnBrush";
            Arc.SetResourceReference(Shape.StrokeProperty, colorKey);
            Arc.Data = Ring(r.Score);

            Headline.Text = r.Score >= 80 ? "Your PC is in great shape"
                : r.Score >= 60 ? "Your PC is doing okay"
                : "Your PC needs attention";
            Subline.Text = Format.Bytes(r.JunkBytes) + " of junk and " + r.StartupCount + " startup apps found.";

            JunkText.Text = Format.Bytes(r.JunkBytes);
            StartupText.Text = r.StartupCount.ToString();
            // A DiskTotal of 0 shows "--" instead of a percentage; usage above 80% is coloured
            // with WarnBrush.
            DiskText.Text = r.DiskTotal == 0 ? "--" : r.DiskUsedPct.ToString("0") + "%";
            DiskText.SetResourceReference(TextBlock.ForegroundProperty,
                r.DiskUsedPct > 80 ? "WarnBrush" : "TextBrush");

            // "--" appears only when both type and health are "Unknown"; otherwise both values are
            // joined.
            DiskHealthText.Text = r.DiskType == "Unknown" && r.DiskHealth == "Unknown"
                ? "--" : r.DiskType + " · " + r.DiskHealth;
            DiskHealthText.SetResourceReference(TextBlock.ForegroundProperty,
                r.DiskHealth == "Good" ? "OkBrush" : r.DiskHealth == "Unknown" ? "TextBrush" : "WarnBrush");

            // Binds a list copy of the issues; each button's Tag is read in IssueAction_Click.
            IssueList.ItemsSource = r.Issues.ToList();
        }

        /// <summary>Donut ring that fills clockwise to the score.</summary>
        private static Geometry Ring(int score)
        {
            // Converts the score to radians at 3.6 degrees per point. It is capped at 359.9
            // degrees because an arc that ends at its own start point draws nothing, so a score of
            // 100 still shows a near-full ring.
            double angle = Math.Min(359.9, score * 3.6) * Math.PI / 180.0;
            var start = new Point(66, 6);
            // The circle's centre is (66,66) with radius 60, and the arc starts at the top. For
            // example, a score of 25 gives 90 degrees, so the end point is (126,66).
            var end = new Point(66 + 60 * Math.Sin(angle), 66 - 60 * Math.Cos(angle));
            var figure = new PathFigure { StartPoint = start, IsClosed = false };
            // The large-arc flag is set once the angle passes 180 degrees (scores above 50);
            // without it, a score of 75 would draw the short 90-degree arc instead of 270 degrees.
            figure.Segments.Add(new ArcSegment(end, new Size(60, 60), 0, angle > Math.PI,
                SweepDirection.Clockwise, true));
            return new PathGeometry(new[] { figure });
        }

        private void Busy(string text)
        {
            bool busy = text != null;
            BusyText.Text = text ?? "";
            BusyPanel.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            ActionRow.Visibility = busy ? Visibility.Collapsed : Visibility.Visible;
            // Hides the previous result card whenever new work starts; Busy(null) leaves the card
            // as it is, so a just-shown result stays visible.
            if (busy) ResultCard.Visibility = Visibility.Collapsed;
        }

        private async void Clean_Click(object sender, RoutedEventArgs e) => await CleanNow();

        private async void Rescan_Click(object sender, RoutedEventArgs e) => await Scan();

        private async void IssueAction_Click(object sender, RoutedEventArgs e)
        {
            // "clean" runs CleanNow in place, "cleanpage" opens the clean page, and any other tag
            // is used directly as the page name.
            var tag = (string)((Button)sender).Tag;
            if (tag == "clean") await CleanNow();
            else if (tag == "cleanpage") MainWindow.Instance.Navigate("clean");
            else MainWindow.Instance.Navigate(tag);
        }
    }

    /// <summary>
    /// Returns true when the license allows use. Otherwise it shows an information message, sends
    /// the user to the settings page and returns false, so callers stop before a restore point or
    /// any cleaning.
    /// </summary>
    internal static class Gate
    {
        public static bool CanClean()
        {
            if (AppState.License.CanUse) return true;
            MessageBox.Show("আপনার ফ্রি ট্রায়াল বা লাইসেন্সের মেয়াদ শেষ। চালিয়ে যেতে লাইসেন্স কি দিয়ে অ্যাক্টিভেট করুন।",
                "Master Cleaner", MessageBoxButton.OK, MessageBoxImage.Information);
            MainWindow.Instance.Navigate("settings");
            return false;
        }
    }
}
