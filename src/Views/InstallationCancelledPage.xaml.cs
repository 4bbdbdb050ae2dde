/*
 * Final page after a cancelled installation. Close turns off NLog, deletes the log files and shuts
 * the program down, and the title shrinks its font until it fits its set size.
 */
using System.Windows;
using System.Windows.Controls;
using UIApplication.assets.localization;
using UIApplication.Models.BrarozoLogger;

namespace UIApplication.Views
{
    public partial class InstallationCancelledPage : Page
    {
        public InstallationCancelledPage()
        {
            InitializeComponent();
            BindCallbacks();
        }

        private void finish_Click(object sender, RoutedEventArgs e)
        {
            BrarozoLoggerConfig.DisableNLog();
            BrarozoLoggerConfig.DeleteLogFiles();
            Program.InvokeShutdown();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LocalizeStrings();
        }

        private void LocalizeStrings()
        {
            TitleText.Text = localization.CancelledPage_MainTitle;
            Description.Text = localization.CancelledPage_Description;
            close.Content = localization.Button_Close;
        }

        private void BindCallbacks()
        {
            this.TitleText.SizeChanged += TitleText_SizeChanged;
        }

        private void TitleText_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            System.Windows.Controls.TextBlock textBlock = sender as System.Windows.Controls.TextBlock;

            if (textBlock != null)
            {
                double actualWidth = textBlock.ActualWidth;
                double actualHeight = textBlock.ActualHeight;

                // Each shrink can change the rendered size and raise SizeChanged again, so the
                // font steps down one point at a time, for example 24, then 23, then 22, until the
                // text fits. If Width or Height is unset (NaN), the comparison is false and
                // nothing shrinks.
                if (actualWidth > textBlock.Width || actualHeight > textBlock.Height)
                {
                    textBlock.FontSize--;
                    textBlock.LineHeight = textBlock.FontSize;
                }
            }
        }
    }
}
