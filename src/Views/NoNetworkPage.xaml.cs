/*
 * Shows a localized no-network message with two choices: cancel navigates to a CancelPage that is
 * given this page, and try again navigates to a new ConnectDevicePage.
 */
using System.Windows;
using System.Windows.Controls;

using UIApplication.Models.Utils;

namespace UIApplication.Views;

/// <summary>
///     Interaction logic for NoNetworkPage.xaml
/// </summary>
public partial class NoNetworkPage : Page
{
    public NoNetworkPage()
    {
        InitializeComponent();
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // The texts are filled in on Loaded, after InitializeComponent has created the named
        // elements that LocalizeStrings writes to.
        LocalizeStrings();
    }

    private void LocalizeStrings()
    {
        TitleText.Text = assets.localization.localization.NoNetworkPage_MainText;
        Description.Text = assets.localization.localization.NoNetworkPage_Description;
        tryAgain.Content = assets.localization.localization.Button_TryAgain;
        cancel.Content = assets.localization.localization.Button_Cancel;
    }

    private void cancel_Click(object sender, RoutedEventArgs e)
    {
        NavigationService.Navigate(new CancelPage(this));
    }

    private void tryAgain_Click(object sender, RoutedEventArgs e)
    {
        NavigationService.Navigate(new ConnectDevicePage());
    }
}
