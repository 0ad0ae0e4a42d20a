/*
 * Shows a placeholder page with a title and body text, and optionally a button that opens the
 * system list of startup programs.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MasterCleaner.Services;

namespace MasterCleaner.Views
{
    /// <summary>Placeholder body for tools that have not been built yet.</summary>
    public partial class ComingSoonView : UserControl
    {
        public ComingSoonView(string title, string body, bool showTaskManager = false)
        {
            InitializeComponent();
            TitleText.Text = title;
            BodyText.Text = body;
            TaskManagerButton.Visibility = showTaskManager ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TaskManager_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Below OS version 6.2 the startup list is opened with msconfig; otherwise Task
                // Manager is opened on its startup tab. A failed launch is logged, not rethrown.
                if (Environment.OSVersion.Version < new Version(6, 2))
                    Process.Start("msconfig.exe", "-4");
                else
                    Process.Start("taskmgr.exe", "/0 /startup");
            }
            catch (Exception ex) { AppPaths.Log("startup list: " + ex.Message); }
        }
    }
}
