/*
 * Loads the settings and builds the shared licence and referral services. It then starts one of
 * three modes, chosen by the first command-line argument: the assistant window, a one-off auto
 * clean or the main window.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MasterCleaner.Services;
using MasterCleaner.Views;

namespace MasterCleaner
{
    /// <summary>Starts as the main window, the desktop robot (/assistant) or the
    /// scheduled clean (/autoclean).</summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppState.Settings = AppSettings.Load();
            AppState.License = new LicenseService(AppState.Settings);
            // The referral service is tied to the licence's MachineId, so the licence service must
            // be built first.
            AppState.Referral = new ReferralService(AppState.Settings, AppState.License.MachineId);
            AppState.License.Touch();
            if (AppState.Referral.ShouldRefresh) Task.Run(() => AppState.Referral.Refresh());
            Theme.LoadSaved();

            // Only the first argument counts, and it is compared in lower case. With no argument
            // this gives null, which falls through to the main window.
            string mode = e.Args.FirstOrDefault()?.ToLowerInvariant();
            if (mode == "/assistant") new AssistantWindow().Show();
            else if (mode == "/autoclean")
            {
                AutoCleanService.Run();
                // This mode opens no window, so the app is shut down once the clean returns.
                Shutdown();
            }
            else new MainWindow().Show();
        }
    }
}
