/*
 * Lists the known devices by name in a combo box. When Next is pressed, it loads the chosen
 * device's configuration on a worker thread and opens the product selection page with that
 * configuration's name, app data and URL. The list given to the constructor is also kept in
 * availableDevices, so the selected name can be traced back to its config link and hash. Cancel
 * and Back go to fixed pages, and the texts are localized when the page loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UIApplication.assets.localization;
using UIApplication.Models.ConfigUtils;
using UIApplication.Models.Utils;
using UIApplication.Views.Utils;

namespace UIApplication.Views
{
    public partial class DeviceSelectionPage : Page
    { 
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private List<DeviceInfoShort> availableDevices;

        private DeviceSelectionUtils deviceSelectionUtils = new();

        public DeviceSelectionPage(List<DeviceInfoShort> knownDevices)
        {
            InitializeComponent();
            FillComboBox(knownDevices);
            availableDevices = knownDevices;
        }

        private void FillComboBox(List<DeviceInfoShort> knownDevices)
        {
            foreach (var i in knownDevices)
            {
                Selection.Items.Add(i.name);
            }
            // First() throws on an empty list, so the page needs at least one known device; the
            // first name starts out selected.
            Selection.SelectedValue = knownDevices.First().name;
            Selection.SelectedItem = knownDevices.First().name;
        }

        private void LocalizeStrings()
        {
            TitleText.Text = localization.DeviceSelectionPage_MainText;
            Description.Text = localization.DeviceSelectionPage_Description;
            cancel.Content = localization.Button_Cancel;
            back.Content = localization.Button_Back;
            next.Content = localization.Button_Next;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new CancelPage(this));
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new ConnectDevicePage());
        }

        private async void next_Click(object sender, RoutedEventArgs e)
        {
            var currentSelected = Selection.SelectedItem;
            if (currentSelected == null)
            {
                throw new DeviceNotFoundException();
            }
            // The loop does not stop at the first match, so every entry whose name equals the
            // selected text starts its own fetch.
            foreach (var entry in availableDevices)
            {
                if (entry.name == currentSelected.ToString())
                {
                    // Task.Run moves the config fetch off the UI thread, so the page stays
                    // responsive while it is awaited.
                    var result = await ErrorHandlingUtils.Execute(
                        () => Task.Run(() => deviceSelectionUtils.GetDeviceConfig(entry.configLink, entry.hash))
                    , NavigationService);
                    // A null result leads to no navigation, and NavigationService is read again
                    // after the await because it may be null by then.
                    if (result != null && NavigationService != null)
                    {
                        NavigationService.Navigate(new ProductSelectionPage(
                            result.Name, result.AppsData, result.UrlToOpen)
                        );
                    }
                }
            }
        }

        private void Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            next.IsEnabled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LocalizeStrings();
        }
    }
}
