/*
 * Settings screen for license status, theme choice and the referral program, reading everything
 * from the shared AppState.License and AppState.Referral objects. Refresh rebuilds the status,
 * theme and referral text from that state and is called after each action that can change it.
 * License and referral calls run on Task.Run so the window stays responsive. Their Tuple<bool,
 * string> results are shown in a message line coloured by the OkBrush or WarnBrush resource. After
 * license or referral changes, MainWindow.Instance.RefreshLicense keeps the main window in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MasterCleaner.Services;

namespace MasterCleaner.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
            MachineIdBox.Text = AppState.License.MachineId;
            VersionText.Text = "Master Cleaner " + typeof(SettingsView).Assembly.GetName().Version.ToString(3)
                + "  ·  EXAMPLE SOFTWARE";
            Refresh();

            // An unlicensed copy is checked online once when the view loads, and only a successful
            // result (Item1 true) is shown, so a failed check on opening stays silent.
            Loaded += async (s, e) =>
            {
                if (AppState.License.Status != LicenseStatus.Licensed)
                {
                    var result = await System.Threading.Tasks.Task.Run(() => AppState.License.CheckOnline());
                    if (result.Item1) ShowLicenseResult(result);
                }
                // Referral data is fetched only when the card is visible, which the constructor's
                // Refresh decided, and no code is loaded yet.
                if (ReferralCard.Visibility == Visibility.Visible && string.IsNullOrEmpty(AppState.Referral.Code))
                {
                    await System.Threading.Tasks.Task.Run(() => AppState.Referral.Refresh());
                    // The await resumes on the UI thread, so Refresh can touch controls here.
                    Refresh();
                }
            };
        }

        private void Refresh()
        {
            StatusText.Text = AppState.License.Label;
            LightLabel.Text = Mark("Light", "Light");
            DarkLabel.Text = Mark("Dark", "Dark");
            BlueLabel.Text = Mark("Blue", "Brand blue");

            // Free-trial-এ যাদের referral আছে তাদেরই দেখানো — paid user-কে না
            var referral = AppState.Referral;
            // The card is shown only when a referral is available and the license is not Licensed.
            ReferralCard.Visibility = referral.Available && AppState.License.Status != LicenseStatus.Licensed
                ? Visibility.Visible : Visibility.Collapsed;
            ReferralIntro.Text = "বন্ধুকে আপনার কোড দিন। বন্ধু কোডটা ব্যবহার করলে আপনি আর আপনার বন্ধু "
                + "দুজনেই বাড়তি ফ্রি দিন পাবেন।";
            // A null code shows an ellipsis until the referral refresh fills it.
            MyCodeBox.Text = referral.Code ?? "…";
            ReferralStats.Text = referral.Friends + " friends joined  ·  " + referral.BonusDays + " extra days earned";
        }

        private static string Mark(string name, string label)
        {
            // For example, with Theme.Current "Dark", DarkLabel reads "✓ Dark" and the other two
            // labels have no mark.
            return Theme.Current == name ? "✓ " + label : label;
        }

        private void Theme_Click(object sender, RoutedEventArgs e)
        {
            // Each theme button's Tag holds the same name that Mark compares against
            // Theme.Current.
            Theme.Apply((string)((Button)sender).Tag, true);
            Refresh();
        }

        private async void Activate_Click(object sender, RoutedEventArgs e)
        {
            // The key is read on the UI thread because controls can't be accessed from the
            // Task.Run worker.
            var key = KeyBox.Text;
            // The button stays disabled while the activation is pending, so no second request
            // starts.
            ActivateButton.IsEnabled = false; MessageText.Text = "Checking...";
            var result = await System.Threading.Tasks.Task.Run(() => AppState.License.Activate(key));
            ActivateButton.IsEnabled = true;
            ShowLicenseResult(result);
        }

        private async void Check_Click(object sender, RoutedEventArgs e)
        {
            CheckButton.IsEnabled = false; MessageText.Text = "Checking...";
            var result = await System.Threading.Tasks.Task.Run(() => AppState.License.CheckOnline());
            CheckButton.IsEnabled = true;
            ShowLicenseResult(result);
        }

        private void ShowLicenseResult(System.Tuple<bool, string> result)
        {
            // Item2 is the message and Item1 is the success flag that picks the colour.
            MessageText.Text = result.Item2;
            MessageText.SetResourceReference(TextBlock.ForegroundProperty,
                result.Item1 ? "OkBrush" : "WarnBrush");
            Refresh();
            MainWindow.Instance.RefreshLicense();
        }

        private void CopyPcCode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard.SetText can throw when another process holds the clipboard, so a
                // failure is only logged.
                Clipboard.SetText(AppState.License.MachineId);
                MessageText.Text = "পিসি কোড কপি হয়েছে। WhatsApp-এ আমাদের এজেন্টকে পেস্ট করে পাঠান।";
                MessageText.SetResourceReference(TextBlock.ForegroundProperty, "OkBrush");
            }
            catch (Exception ex) { AppPaths.Log("clipboard: " + ex.Message); }
        }

        private void Buy_Click(object sender, RoutedEventArgs e)
        { MainWindow.OpenUrl(AppState.License.BuyLink); }

        private string ShareText
        {
            // Callers check Referral.Link for null before using this text.
            get { return "আমি Master Cleaner দিয়ে পিসি দ্রুত করছি। তুমিও ফ্রি ট্রাই করো, আমার কোড "
                    + AppState.Referral.Code + " দিলে বাড়তি ফ্রি দিন পাবে: " + AppState.Referral.Link; }
        }

        private void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            if (AppState.Referral.Link == null) return;
            try { Clipboard.SetText(ShareText); ReferralMessage.Text = "লিংক কপি হয়েছে। বন্ধুকে পেস্ট করে পাঠিয়ে দিন।"; }
            catch (Exception ex) { AppPaths.Log("clipboard: " + ex.Message); }
        }

        private void ShareWhatsApp_Click(object sender, RoutedEventArgs e)
        {
            if (AppState.Referral.Link == null) return;
            // EscapeDataString percent-encodes the whole message, including the Bengali text and
            // spaces, so it travels as one text query value.
            MainWindow.OpenUrl("https://wa.me/?text=" + Uri.EscapeDataString(ShareText));
        }

        private async void Redeem_Click(object sender, RoutedEventArgs e)
        {
            var code = FriendCodeBox.Text;
            RedeemButton.IsEnabled = false; ReferralMessage.Text = "Checking...";
            // The friend code is read before Task.Run for the same thread reason as the activation
            // key.
            var r = await System.Threading.Tasks.Task.Run(() => AppState.Referral.Redeem(code));
            ReferralMessage.Text = r.Item2;
            ReferralMessage.SetResourceReference(TextBlock.ForegroundProperty, r.Item1 ? "OkBrush" : "WarnBrush");
            RedeemButton.IsEnabled = true;
            Refresh();
            MainWindow.Instance.RefreshLicense();
        }
    }
}
