/*
 * Moves a progress bar forward on a fixed timer, with no link to any measured transfer, and goes
 * on to the installing page once the bar reaches 100.
 */
using System;
using System.Windows;
using UIApplication.assets.localization;
using UIApplication.Views.Utils;

namespace UIApplication.Views
{
    public partial class DownloadingPage : System.Windows.Controls.Page
    {
        private System.Timers.Timer timer;

        public DownloadingPage()
        {
            InitializeComponent();

            // The timer ticks every 250 ms and each tick adds 10 points. If the bar starts at 0,
            // ten ticks reach 100 and the eleventh stops the timer and navigates, about 2.75 s in
            // all.
            timer = new System.Timers.Timer(250);
            timer.Elapsed += AnimateProgress;
            timer.Start();
        }

        private void AnimateProgress(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so the progress bar and text are updated
            // through the dispatcher.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (progressBar.Value < 100)
                {
                    progressBar.Value += 10;

                    var progress = progressBar.Value;
                    ProgressText.Text = progress.ToString() + "% " + progress.ToString() + "/100";
                }
                else
                {
                    timer.Stop();
                    this.NavigateTo("InstallingPage.xaml");
                }
            }));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LocalizeStrings();
        }

        private void LocalizeStrings()
        {
            TitleText.Text = localization.DownloadingPage_MainTitle;
            Description.Text = localization.DownloadingPage_Description;
        }

    }
}
