/*
 * Shows a spinner while it looks for a connected device on a background thread, then moves on. If
 * a device is found, it goes to the device-detected page with that device's name, app data and
 * URL. If not, it loads the known devices and goes to the device selection page. Both lookups run
 * through ErrorHandlingUtils.Execute with the page's NavigationService, and a null known-devices
 * result leaves the page where it is. The search runs once per page instance, even if the page
 * loads again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using NLog;
using UIApplication.assets.localization;
using UIApplication.Models.ConfigUtils;
using UIApplication.Models.Utils;

namespace UIApplication.Views
{
    public partial class LoadingDevicePage : Page
    {
        private bool _loaded = false;
        private DeviceSelectionUtils deviceSelectionUtils = new DeviceSelectionUtils();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public LoadingDevicePage()
        {
            InitializeComponent();
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Strings are localized on every load, but the device search below runs only on the
            // first load.
            LocalizeStrings();

            if (_loaded) return;
            _loaded = true;

            Logger.Trace("Waiting for the user to connect their I.R.I.S. device...");

            StartSpinAnimation();

            // The lookup runs on a thread-pool thread so the spinner keeps turning while it waits.
            DeviceSelectionUtils.DeviceSelected? deviceSelected = await ErrorHandlingUtils.Execute(async () =>
            {
                return await Task.Run(() => deviceSelectionUtils.FetchConnectedDevice());
            },
                NavigationService
            );

            if (deviceSelected != null)
            {
                Logger.Trace($"Device {deviceSelected.Name} has been detected!");
                NavigationService.Navigate(new DeviceDetectedPage(deviceSelected.Name, deviceSelected.AppsData, deviceSelected.UrlToOpen));
            }
            else if (NavigationService != null)
            {
                Logger.Trace("Device not found, proceeding to device selection page...");
                List<DeviceInfoShort>? knownDevices = await ErrorHandlingUtils.Execute(async () =>
               {
                   return await Task.Run(() => deviceSelectionUtils.GetKnownDevices());
               },
                   NavigationService
               );

                if (knownDevices != null)
                {
                    NavigationService.Navigate(new DeviceSelectionPage(knownDevices));
                }
            }
        }

        private void LocalizeStrings()
        {
            // Page elements
            TitleText.Text = localization.LoadingDevicePage_MainText;
            Description.Text = localization.LoadingDevicePage_Description;
        }

        private void StartSpinAnimation()
        {
            var rotate = new RotateTransform();
            spinner.RenderTransform = rotate;
            spinner.RenderTransformOrigin = new Point(0.5, 0.5); // rotate around center

            // One full turn (0 to 360 degrees) per second, repeated forever by the storyboard
            // below.
            var rotateAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(1),
            };

            var story = new Storyboard();
            story.Children.Add(rotateAnimation);
            Storyboard.SetTarget(rotateAnimation, spinner);
            // The path points at the Angle of the RotateTransform assigned above, so it depends on
            // RenderTransform still being that transform when the storyboard starts.
            Storyboard.SetTargetProperty(rotateAnimation, new PropertyPath("RenderTransform.Angle"));

            story.RepeatBehavior = RepeatBehavior.Forever;
            story.Begin();
        }
    }
}
