/*
 * Installs a list of apps on a background task while showing one progress row per app, then
 * enables a button that leads to the success, cancelled or error page depending on the installer's
 * final state. While the installer is not in a final state, closing the window is turned into a
 * visit to the cancel page and system shutdown queries are refused. State changes reach the page
 * through the installer's PropertyChanged event and are applied to the controls through the
 * dispatcher. If the user asked to close and the installation then ends, logs are removed and the
 * dispatcher is shut down. Handlers are registered on the first load and removed on unload only
 * after the installation has ended.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIApplication.assets.localization;
using UIApplication.Models.BrarozoLogger;
using UIApplication.Models.Installer;
using UIApplication.Models.Utils;
using UIApplication.Views.Utils;
using System.Windows.Interop;
using System.Windows.Threading;
using NLog;
using System.Windows.Navigation;

namespace UIApplication.Views
{
    public partial class InstallingPage : Page
    {
        /// <summary>
        /// Windows message sent to top-level windows when the session is about to end, such as at
        /// logoff or shutdown.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x0011;

        /// <summary>
        /// Kept so UnregisterEventHandlers can remove the same hook; stays null if no window was
        /// found, and is reset to null after removal.
        /// </summary>
        private HwndSource? _hwndSource = null;
        private List<PackageProgress> _optionsProgress = new List<PackageProgress>();
        private List<AppData> _appData;
        /// <summary>
        /// Default target of the next button; Installer_StateChanged replaces it according to the
        /// installer's final state.
        /// </summary>
        private string _nextPage = "InstallationSuccessPage.xaml";
        private string _urlToOpen = "";
        private Installer _installer;
        /// <summary>
        /// Set when a window close was blocked during installation, so that Installer_StateChanged
        /// exits the application as soon as the installation ends.
        /// </summary>
        private bool _pageClosing = false;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly object _pageLoadedLockObject = new object();
        private bool _pageLoaded = false;
        /// <summary>
        /// Lock-guarded flag that lets Page_Loaded do its setup only once, because Loaded can fire
        /// again when the same page instance is shown again.
        /// </summary>
        private bool PageLoaded
        {
            get
            {
                lock (_pageLoadedLockObject)
                {
                    return _pageLoaded;
                }
            }
            set
            {
                lock (_pageLoadedLockObject)
                {
                    _pageLoaded = value;
                }
            }
        }

        /// <summary>
        /// Progress rows are created in list order. The installer is only created here; it starts
        /// in Page_Loaded.
        /// </summary>
        internal InstallingPage(List<AppData> appData, string urlToOpen)
        {
            InitializeComponent();
            _appData = appData;
            _urlToOpen = urlToOpen;

            foreach (var app in appData)
            {
                AddOption(app);
            }

            _installer = new Installer();
        }

        /// <summary>
        /// Determines whether the installation is finished. 
        /// </summary>
        /// <returns>True if the installation has been completed, cancelled or failed, false otherwise.</returns>
        private bool InstallationDone()
        {
            // Any other state, including Waiting, counts as still running and keeps the close and
            // shutdown protection active.
            return _installer.State == InstallerState.Completed ||
                _installer.State == InstallerState.Cancelled ||
                _installer.State == InstallerState.Failed;
        }

        /// <summary>
        /// Shows the cancel page as a confirmation popup if the window is being closed
        /// </summary>
        private void MainWindowEvents_Closing(object? sender, CancelEventArgs e)
        {
            Logger.Info("Windows closing event");
            if (!InstallationDone())
            {
                // Cancelling the event keeps the window open, and the user sees the cancel page as
                // a confirmation instead.
                e.Cancel = true;

                _pageClosing = true;

                NavigationService.Navigate(new CancelPage(this, _installer));
            }
        }

        /// <summary>
        /// Prevents the system shutdown while the installation is still running
        /// </summary>
        private IntPtr SystemEventHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_QUERYENDSESSION)
            {
                Logger.Info("System shutdown queried");
                if (!InstallationDone())
                {
                    Logger.Info("System shutdown prevented");
                    // Marking the message handled with a zero result answers the query with FALSE,
                    // which asks Windows not to end the session. Once the installation is done,
                    // the message passes on unhandled.
                    handled = true;
                    return IntPtr.Zero;
                }
            }

            return IntPtr.Zero;
        }

        private void RegisterEventHandlers()
        {
            Logger.Debug("Register event handlers");

            _installer.PropertyChanged += Installer_StateChanged;

            // GetWindow returns null if the page is not yet in a window, and then only installer
            // state changes are tracked, with no close or shutdown interception.
            Window? mainWindow = Window.GetWindow(this);
            if (mainWindow != null)
            {
                mainWindow.Closing += MainWindowEvents_Closing;

                IntPtr mainWindowHandle = new WindowInteropHelper(mainWindow).Handle;
                HwndSource hwndSource = HwndSource.FromHwnd(mainWindowHandle);

                hwndSource.AddHook(SystemEventHandler);
                _hwndSource = hwndSource;
            }
        }
        private void UnregisterEventHandlers()
        {
            Logger.Debug("Unregister event handlers");

            _installer.PropertyChanged -= Installer_StateChanged;

            Window? mainWindow = Window.GetWindow(this);
            if (mainWindow != null)
            {
                mainWindow.Closing -= MainWindowEvents_Closing;
            }

            if (_hwndSource != null)
            {
                _hwndSource.RemoveHook(SystemEventHandler);
                _hwndSource = null;
            }
        }

        /// <summary>
        /// Each row sits 50 units below the previous one at x 104. For example, the first row (i =
        /// 0) is at y 208 and the third row (i = 2) is at y 308.
        /// </summary>
        public PackageProgress AddOption(AppData app)
        {
            // option i
            int i = _optionsProgress.Count;

            // add to window
            PackageProgress option = new PackageProgress(app, ref canvas1);

            // set its position
            option.SetPosition(104, 208 + (i) * 50);

            // set its font
            option.SetFont((FontFamily)FindResource("Poppins"));

            // add to list
            _optionsProgress.Add(option);

            return option;
        }

        private async Task StartInstallation()
        {
            Logger.Trace("Trying to start installation...");
            // Runs the installer on a thread-pool thread so the UI thread stays free for progress
            // updates and for close and shutdown messages. Exceptions reach the awaiting caller
            // through the task.
            await Task.Run(() =>
            {
                _installer.StartInstallation(_appData);
            });
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Guards against a second setup, which would add the handlers twice.
            if (PageLoaded) return;
            PageLoaded = true;

            LocalizeStrings();

            RegisterEventHandlers();

            // Only a waiting installer is started, so showing this page again after the run began
            // or ended does not start a second run.
            if (_installer.State == InstallerState.Waiting)
            {
                Logger.Trace("Trying to start installation...");
                await ErrorHandlingUtils.Execute(StartInstallation, NavigationService);
            }
        }

        private async void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Handlers stay attached while the installation runs, so navigating to the cancel
            // page, which unloads this page, does not drop the close and shutdown protection.
            if (InstallationDone())
            {
                UnregisterEventHandlers();
            }
        }

        private void LocalizeStrings()
        {
            // Page elements
            TitleText.Text = localization.InstallationPage_MainTitle;
            Description.Text = localization.InstallationPage_Description;
            next.Content = localization.Button_Done;
            cancel.Content = localization.Button_Cancel;
        }

        private bool IsRebootRequired()
        {
            // A reboot is reported only if at least one app was actually installed (state Done and
            // not skipped) and asks for a reboot. An empty list gives false.
            return _appData.Any(
                appData => appData.InstallationState == InstallationState.Done &&
                !appData.InstallationSkipped &&
                appData.RebootRequired
                );
        }

        private void next_Click(object sender, RoutedEventArgs e)
        {
            // The error and success pages need constructor arguments, so they are built here. Any
            // other target, such as the cancelled page, is opened by name through NavigateTo.
            if (_nextPage == "ErrorPage.xaml")
            {
                NavigationService.Navigate(new ErrorPage(ErrorCode.InstallError));
            }
            else if (_nextPage == "InstallationSuccessPage.xaml")
            {
                NavigationService.Navigate(new InstallationSuccessPage(_urlToOpen, IsRebootRequired(), _installer));
            }
            else
            {
                this.NavigateTo(_nextPage);
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new CancelPage(this, _installer));
        }

        private void Installer_StateChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Changes to other properties are ignored.
            if (e.PropertyName == "State")
            {
                Logger.Debug($"Installer state changed to {_installer.State}");

                // This check runs before the UI update below, so a close the user asked for during
                // installation ends the application instead of waiting for the next button.
                if (InstallationDone() && _pageClosing)
                {
                    Logger.Debug("Shutting down application");
                    BrarozoLoggerConfig.DisableNLog();
                    BrarozoLoggerConfig.DeleteLogFiles();
                    Dispatcher.InvokeShutdown();
                }

                // The installer runs on a thread-pool thread, so control updates are marshalled to
                // the page's dispatcher thread.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    switch (_installer.State)
                    {
                        case InstallerState.Completed:
                            _nextPage = "InstallationSuccessPage.xaml";
                            next.IsEnabled = true;
                            break;
                        case InstallerState.Cancelled:
                            _nextPage = "InstallationCancelledPage.xaml";
                            next.IsEnabled = true;
                            break;
                        case InstallerState.Failed:
                            _nextPage = "ErrorPage.xaml";
                            next.IsEnabled = true;
                            break;
                        // Non-final states leave the target page and the button unchanged.
                        default:
                            break;
                    }
                }));
            }
        }
    }
}
