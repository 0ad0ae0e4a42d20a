/*
 * Lets the user choose which cleaning targets to run, shows the combined size of the chosen ones,
 * and cleans them. On load, each target's Selected flag is reset to its DefaultOn value, and every
 * target is measured on a background thread before the list is rebound. Cleaning first passes the
 * license gate, an optional Recycle Bin confirmation and a restore point. It then sums each
 * target's CleanOutcome, clears the cached dashboard scan and measures again. Busy disables the
 * button and the list while any of this work runs.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MasterCleaner.Services;

namespace MasterCleaner.Views
{
    public partial class CleanView : UserControl
    {
        public CleanView()
        {
            InitializeComponent();
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (var t in AppState.Targets) t.Selected = t.DefaultOn;
            await Measure();
        }

        private async Task Measure()
        {
            Busy("Measuring...");
            await Task.Run(() => { foreach (var t in AppState.Targets) t.Measure(); });
            // Clearing the source before reassigning the same collection makes the list read every
            // item again. Assigning the same reference on its own is not a change, so freshly
            // measured sizes would not show.
            TargetList.ItemsSource = null;
            TargetList.ItemsSource = AppState.Targets;
            UpdateTotal();
            Busy(null);
        }

        private void UpdateTotal()
        {
            // Adds Size over the selected targets only; with nothing selected the total is 0.
            long total = AppState.Targets.Where(t => t.Selected).Sum(t => t.Size);
            TotalText.Text = Format.Bytes(total) + " selected";
        }

        private async void Clean_Click(object sender, RoutedEventArgs e)
        {
            // Takes a snapshot, so the background clean works on exactly the targets that were
            // ticked at click time.
            var chosen = AppState.Targets.Where(t => t.Selected).ToList();
            if (chosen.Count == 0) return;
            if (!Gate.CanClean()) return;

            // The Yes/No warning appears only when a Recycle Bin target is chosen; any answer
            // other than Yes stops before a restore point is made.
            if (chosen.Any(t => t.IsRecycleBin) &&
                MessageBox.Show("Recycle Bin খালি করলে ফাইলগুলো আর ফেরত আনা যাবে না। চালিয়ে যাবেন?",
                    "Master Cleaner", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            Busy("Creating a restore point...");
            // The restore point is awaited before the cleaning step starts, so it exists before
            // any file is deleted.
            await Task.Run(() => RestorePoint.Create("Master Cleaner - before cleaning"));

            Busy("Cleaning...");
            var outcome = await Task.Run(() =>
            {
                var total = new CleanOutcome();
                foreach (var t in chosen)
                {
                    var o = t.Clean();
                    total.Bytes += o.Bytes;
                    total.Files += o.Files;
                }
                return total;
            });
            AppPaths.Log($"clean (custom): {outcome.Files} files, {outcome.Bytes} bytes");

            // With LastScan null, DashboardView scans again on its next load instead of showing
            // figures from before this clean.
            AppState.LastScan = null;
            await Measure();
            // Set after Measure, because Measure ends with Busy(null), which blanks StatusText.
            StatusText.Text = $"Done. {Format.Bytes(outcome.Bytes)} freed, {outcome.Files:N0} files removed. Files in use were skipped.";
        }

        private void Check_Click(object sender, RoutedEventArgs e) => UpdateTotal();

        private void Busy(string text)
        {
            bool busy = text != null;
            StatusText.Text = text ?? "";
            Progress.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            CleanButton.IsEnabled = !busy;
            TargetList.IsEnabled = !busy;
        }
    }
}
