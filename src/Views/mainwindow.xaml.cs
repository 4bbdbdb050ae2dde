using System;
using System.Windows;
using System.Windows.Controls;
using UIApplication.assets.localization;
using UIApplication.Views;

namespace UIApplication
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _NavigationFrame.Navigate(new StartPage());
        }

        /// <summary>
        /// Depending on the page shown, closing either goes ahead or is cancelled so the window
        /// stays open.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Content stays null until the first navigation has completed.
            Page? currentPage = (Page?)_NavigationFrame.Content;

            switch (DetermineOnCloseBehavior(currentPage))
            {
                case (OnCloseBehavior.ShowCancelPage):
                    // Navigate only starts the navigation, so Content is still the current page
                    // here.
                    _NavigationFrame.Navigate(new CancelPage((Page)_NavigationFrame.Content));
                    e.Cancel = true;
                    return;
                case OnCloseBehavior.CloseWindow:
                    base.OnClosing(e);
                    return;
                case OnCloseBehavior.Ignore:
                    e.Cancel = true;
                    return;
            }
        }

        /// <summary>
        /// Matches the exact type, so a subclass of a listed page, any unlisted page, or no page yet,
        /// gets Ignore and the window cannot be closed on it.
        /// </summary>
        private OnCloseBehavior DetermineOnCloseBehavior(Page? currentPage)
        {
            Type? type = currentPage?.GetType();

            // StartPage, EULAPage, LegalNoticePage, ConnectDevicePage
            if (type == typeof(StartPage)) return OnCloseBehavior.ShowCancelPage;
            if (type == typeof(EULAPage)) return OnCloseBehavior.ShowCancelPage;
            if (type == typeof(LegalNoticePage)) return OnCloseBehavior.ShowCancelPage;
            if (type == typeof(ConnectDevicePage)) return OnCloseBehavior.ShowCancelPage;

            // DeviceDetectedPage, ProductSelectionPage, DownloadingPage, DeviceSelectionPage, NoNetworkPage
            if (type == typeof(DeviceDetectedPage)) return OnCloseBehavior.ShowCancelPage;
            if (type == typeof(ProductSelectionPage)) return OnCloseBehavior.ShowCancelPage;
            if (type == typeof(DownloadingPage)) return OnCloseBehavior.ShowCancelPage;
            if (type == typeof(DeviceSelectionPage)) return OnCloseBehavior.ShowCancelPage;
            if (type == typeof(NoNetworkPage)) return OnCloseBehavior.ShowCancelPage;

            // InstallingPage
            if (type == typeof(InstallingPage)) return OnCloseBehavior.CloseWindow;

            // InstallationSuccessPage, InstallationCancelledPage, ErrorPage
            if (type == typeof(InstallationSuccessPage)) return OnCloseBehavior.CloseWindow;
            if (type == typeof(InstallationCancelledPage)) return OnCloseBehavior.CloseWindow;
            if (type == typeof(ErrorPage)) return OnCloseBehavior.CloseWindow;

            // LoadingDevicePage
            if (type == typeof(LoadingDevicePage)) return OnCloseBehavior.Ignore;

            // CancelPage (but this path would never occur realistically)
            if (type == typeof(CancelPage)) return OnCloseBehavior.Ignore;

            // Default fallback if no match
            return OnCloseBehavior.Ignore;
        }

        /// <summary>
        /// ShowCancelPage is 0, so it is also this enum's default value.
        /// </summary>
        public enum OnCloseBehavior
        {
            ShowCancelPage = 0,
            Ignore = 1,
            CloseWindow = 2
        }
    }
}
