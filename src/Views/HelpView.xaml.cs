/*
 * Shows WhatsApp contact text from AppState.Settings when constructed, and each button opens a
 * settings-based link through MainWindow.OpenUrl.
 */
using System.Windows;
using System.Windows.Controls;
using MasterCleaner.Services;

namespace MasterCleaner.Views
{
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            InitializeComponent();
            WhatsAppText.Text = AppState.Settings.WhatsAppDisplay + " — সাধারণত কয়েক মিনিটে উত্তর পাবেন।";
        }

        /// <summary>
        /// The link uses the raw WhatsApp setting, while the label uses WhatsAppDisplay, so the two
        /// can differ in format.
        /// </summary>
        private void WhatsApp_Click(object sender, RoutedEventArgs e) =>
            MainWindow.OpenUrl("https://wa.me/" + AppState.Settings.WhatsApp);

        private void Website_Click(object sender, RoutedEventArgs e) =>
            MainWindow.OpenUrl(AppState.Settings.Website);

        private void Guide_Click(object sender, RoutedEventArgs e) =>
            MainWindow.OpenUrl(AppState.Settings.GuideUrl);
    }
}
