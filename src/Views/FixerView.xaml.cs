/*
 * Lets the user switch Windows Update off or on. ShowStatus reads WindowsUpdateControl.IsOff to
 * set the label, pill colour and buttons, and both click handlers go through Run, which ends by
 * calling ShowStatus again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MasterCleaner.Services;

namespace MasterCleaner.Views
{
    public partial class FixerView : UserControl
    {
        public FixerView()
        {
            InitializeComponent();
            ShowStatus();
        }

        /// <summary>
        /// Only the button that would change the current state is enabled.
        /// </summary>
        private void ShowStatus()
        {
            var off = WindowsUpdateControl.IsOff;
            StatusText.Text = off ? "OFF" : "ON";
            StatusPill.SetResourceReference(Border.BackgroundProperty,
                off ? "WarnBrush" : "OkBrush");
            OffButton.IsEnabled = !off;
            OnButton.IsEnabled = off;
        }

        private async void Off_Click(object sender, RoutedEventArgs e)
        {
            // Only turning off is gated by Gate.CanClean.
            if (!Gate.CanClean()) return;
            await Run(WindowsUpdateControl.TurnOff, "Windows Update বন্ধ করা হয়েছে।");
        }

        private async void On_Click(object sender, RoutedEventArgs e)
        {
            await Run(WindowsUpdateControl.TurnOn, "Windows Update চালু করা হয়েছে।");
        }

        private async System.Threading.Tasks.Task Run(Action action, string done)
        {
            // Both buttons stay disabled until ShowStatus re-enables one, blocking repeat clicks
            // during the change.
            OffButton.IsEnabled = OnButton.IsEnabled = false;
            ResultText.Text = "Please wait...";
            // The action runs on a thread-pool thread so the UI stays responsive, and the await
            // resumes on the UI thread for the updates that follow.
            await System.Threading.Tasks.Task.Run(action);
            ResultText.Text = done;
            ShowStatus();
        }
    }
}
