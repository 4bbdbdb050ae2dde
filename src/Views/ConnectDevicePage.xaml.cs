/*
 * Shows the device-connection step of the page flow, fills its texts from the localization
 * resources on each load, and moves to the cancel page, the previous page or the next page from
 * its three buttons.
 */
using System.Windows;
using System.Windows.Controls;
using UIApplication.assets.localization;
using UIApplication.Views.Utils;

namespace UIApplication.Views
{
    public partial class ConnectDevicePage : Page
    {
        private bool _loaded = false;

        public ConnectDevicePage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the guard, so the texts are set again each time Loaded fires.
            LocalizeStrings();

            // Loaded can fire more than once, so any setup added below this guard runs only on the
            // first load.
            if (_loaded)
                return;
            _loaded = true;
        }
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Hands this page instance to CancelPage, as MainWindow does when the window is closed
            // on this page.
            NavigationService.Navigate(new CancelPage(this));
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            this.NavigateTo("LegalNoticePage.xaml");
        }

        private void next_Click(object sender, RoutedEventArgs e)
        {
            this.NavigateTo("LoadingDevicePage.xaml");
        }


        private void LocalizeStrings()
        {
            TitleText.Text = localization.ConnectDevicePage_MainText;
            Description.Text = localization.ConnectDevicePage_Description;

            cancel.Content = localization.Button_Cancel;
            back.Content = localization.Button_Back;
            next.Content = localization.Button_Next;
        }

    }
}
