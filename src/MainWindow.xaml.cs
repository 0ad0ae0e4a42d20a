/*
 * Hosts one page at a time in PageHost, built fresh by Create from a string key, and keeps the
 * side menu's selection matched to it. Navigate records the key before it selects the menu item.
 * The SelectionChanged that this selection raises then finds the same key, so the page is not
 * built twice.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MasterCleaner.Services;
using MasterCleaner.Views;

namespace MasterCleaner
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each constructed window sets this, so it refers to the latest one.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        private string current;

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            RefreshLicense();
            Navigate("dashboard");
        }

        /// <summary>Shows a page: dashboard, clean, autoclean, startup, fixer, assistant, settings or help.</summary>
        public void Navigate(string page)
        {
            current = page;
            PageHost.Content = Create(page);
            // A key with no menu item carrying that Tag leaves the menu with nothing selected.
            SideMenu.SelectedItem = SideMenu.Items.Cast<ListBoxItem>().FirstOrDefault(i => (string)i.Tag == page);
        }

        private static UIElement Create(string page)
        {
            switch (page)
            {
                case "clean": return new CleanView();
                case "autoclean": return new AutoCleanView();
                case "startup":
                    return new ComingSoonView("Startup apps",
                        "যে প্রোগ্রামগুলো Windows-এর সাথে নিজে নিজে চালু হয়, সেগুলো পিসি চালু হতে দেরি করায়। তালিকা খুলে অদরকারিগুলো বন্ধ করে দিন।",
                        showTaskManager: true);
                case "fixer": return new FixerView();
                case "assistant": return new AssistantView();
                case "settings": return new SettingsView();
                case "help": return new HelpView();
                // Any key not listed, "dashboard" included, shows the dashboard.
                default: return new DashboardView();
            }
        }

        private void SideMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A click on the page already shown is ignored.
            if (SideMenu.SelectedItem is ListBoxItem item && (string)item.Tag != current) Navigate((string)item.Tag);
        }

        public void RefreshLicense()
        {
            LicenseText.Text = AppState.License.Label;
        }

        public static void OpenUrl(string url)
        {
            AssistantService.OpenUrl(url);
        }
    }
}
