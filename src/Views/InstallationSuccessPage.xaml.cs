/*
 * Shows the last page after a successful installation, with either a close button or restart-now
 * and restart-later buttons, chosen by the reboot flag the caller passes in. The close path opens
 * an optional URL through the shell, turns off logging and deletes the log files, cleans the
 * installer's temporary directory and shuts the program down. The restart path only starts an
 * immediate forced system restart.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using UIApplication.assets.localization;
using UIApplication.Models.BrarozoLogger;
using UIApplication.Models.Installer;
using UIApplication.Models.Utils;

namespace UIApplication.Views
{
    /// <summary>
    /// Interaction logic for InstallationSuccessPage.xaml
    /// </summary>
    public partial class InstallationSuccessPage : Page
    {
        private string _urlToOpen;
        private bool _rebootRequired;
        private Installer _installer;
        private ProcessRunner _processRunner = new ProcessRunner();

        public InstallationSuccessPage(string urlToOpen, bool rebootRequired, Installer installer)
        {
            _urlToOpen = urlToOpen;
            _rebootRequired = rebootRequired;
            _installer = installer;
            InitializeComponent();
        }

        private void reboot_Click(object sender, RoutedEventArgs e)
        {
            // "/r /f /t 0" asks for a restart with no delay that force-closes running
            // applications, so none of the cleanup done in finish_Click happens on this path.
            _processRunner.RunCommandString("shutdown.exe", "/r /f /t 0");
        }

        private void finish_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_urlToOpen))
            {
                // With UseShellExecute the system opens the URL with its default handler instead
                // of treating it as a path to an executable.
                Process.Start(new ProcessStartInfo(_urlToOpen) { UseShellExecute = true });
            }

            BrarozoLoggerConfig.DisableNLog();
            BrarozoLoggerConfig.DeleteLogFiles();

            _installer.CleanTempDir();
            Program.InvokeShutdown();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LocalizeStrings();

            // Runs after LocalizeStrings, so in the reboot case this replaces the default
            // description set there.
            if (_rebootRequired)
            {
                close.Visibility = Visibility.Collapsed;
                restartNow.Visibility = Visibility.Visible;
                restartLater.Visibility = Visibility.Visible;
                Description.Text = localization.SuccessPage_RestartDescription;
            }
            else
            {
                close.Visibility = Visibility.Visible;
                restartNow.Visibility = Visibility.Collapsed;
                restartLater.Visibility = Visibility.Collapsed;
                Description.Text = localization.SuccessPage_Description;
            }
        }

        private void LocalizeStrings()
        {
            TitleText.Text = localization.SuccessPage_MainTitle;
            Description.Text = localization.SuccessPage_Description;
            restartNow.Content = localization.SuccessPage_RestartNow;
            restartLater.Content = localization.SuccessPage_RestartLater;
            close.Content = localization.Button_Close;
        }
    }
}
