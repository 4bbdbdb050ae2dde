/*
 * Builds one large checkbox per entry in appsData for the given device, stacks them on canvasRoot,
 * and keeps the install button's label in step with how many boxes are checked. Tab, Shift+Tab,
 * Enter and Space are taken over by a KeyboardNavigator that cycles through the non-mandatory
 * checkboxes and then cancel, back and next. Next hands the checked apps and the stored URL to
 * InstallingPage. Back returns to ConnectDevicePage, and cancel opens CancelPage with this page.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using UIApplication.assets.localization;
using UIApplication.Models.Installer;
using UIApplication.Models.PackagesUtils;
using UIApplication.Models.Utils;
using UIApplication.Views.Utils;

using System.Linq;
using System.Windows.Input;

namespace UIApplication.Views;

/// <summary>
///     Interaction logic for ProductSelectionPage.xaml
/// </summary>
public partial class ProductSelectionPage : Page
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    private int SelectedNumber;
    private List<CustomCheckboxLarge> ProductOptions = [];
    private string deviceName;
    private List<AppData> appsData = [];
    private bool _loaded = false;


    private InstallerUtils _installerUtils = new();

    private string _urlToOpen;

    private KeyboardNavigator _KeyboardNavigator;

    internal ProductSelectionPage(string deviceName, List<AppData> appsData, string urlToOpen)
    {
        InitializeComponent();
        BindCallbacks();

        this.deviceName = deviceName;
        this.appsData = appsData;
        _urlToOpen = urlToOpen;

        DeviceName.Text = deviceName;

        cancel.SetAction(cancel_Action);
        back.SetAction(back_Action);
        next.SetAction(next_Action);

        // This has to run before the navigator is built, because the loop below reads
        // ProductOptions. It throws DeviceNotFoundException when deviceName is null.
        InitializeProductList();

        _KeyboardNavigator = new KeyboardNavigator(_focusPlaceholder);

        foreach (var item in ProductOptions)
        {
            // Mandatory boxes are left out of the keyboard cycle.
            if (item.IsMandatoryBox() == false)
            {
                _KeyboardNavigator.AddItem(item);
            }
        }
        _KeyboardNavigator.AddItem(cancel);
        _KeyboardNavigator.AddItem(back);
        _KeyboardNavigator.AddItem(next);

    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Tab)
        {
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                _KeyboardNavigator.Previous();
            }
            else
            {
                _KeyboardNavigator.Next();
            }

            // Marking the key handled stops WPF's own focus traversal, so focus moves only in the
            // navigator's order.
            e.Handled = true;
        }
        else if (e.Key == Key.Enter || e.Key == Key.Space)
        {
            // Enter and Space go to the navigator's Action and are consumed here.
            _KeyboardNavigator.Action();
            e.Handled = true;
        }
    }

    private void InitializeProductList()
    {
        Logger.Trace($"Initializing product list for device {deviceName}:");
        if (deviceName == null) throw new DeviceNotFoundException();

        // The UI culture's two-letter code is converted into the key used to pick each app's
        // localized description.
        var currentLanguage = LocalizationConverter.ConvertLanguage(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);

        foreach (var app in appsData)
        {
            Logger.Trace(app.Name);

            var installedPackage = _installerUtils.FindInstalled(app);
             

            // installedVersion stays null when FindInstalled finds no installed package for the
            // app.
            System.Version? installedVersion = null;
            if(installedPackage != null)
            {
                installedVersion = installedPackage.Version;
            }

            AddProductOption(app.Name, app.Localization.Get(currentLanguage), app.Mandatory, app.LicenseType, app.Version, installedVersion);
        }

    }

    public void AddProductOption(string name, string description, bool isMandatory, string licenseType, System.Version version, System.Version installedVersion)
    {
        var newProduct = new CustomCheckboxLarge(name, description, ref canvasRoot, version, installedVersion, licenseType, isMandatory);

        int itemCount = ProductOptions.Count;
        int posX = 104;
        // Rows are placed 65 units apart starting at y = 120, with x fixed at 104. For example,
        // the third option (itemCount 2) lands at y = 250.
        int posY = 120 + (itemCount * 65);

        newProduct.SetCheckboxPosition(posX, posY);
        newProduct.SetFont((FontFamily)FindResource("Poppins"));

        newProduct.AddActionCallback(OnCheckboxUpdate);

        ProductOptions.Add(newProduct);

        // Recounting after each add makes the label reflect any box that is already checked when
        // it is created.
        OnCheckboxUpdate(); 
    }

    private void OnCheckboxUpdate()
    {
        // Recounts from zero over all options, so the result does not depend on which box changed.
        SelectedNumber = 0;

        foreach (CustomCheckboxLarge option in ProductOptions)
        {
            if(option.IsChecked())
            {
                SelectedNumber++;
            }
        }
        next.Content = $"{localization.Button_Install} ({SelectedNumber} {localization.Button_Selected})";
    }


    private List<AppData> GetSelectedApps()
    {
        List<AppData> products = [];
        foreach (var product in ProductOptions)
        {
            if (product.IsChecked())
            {
                // Matches the checkbox Name to AppData.Name, ignoring case. When there is no
                // match, FirstOrDefault adds null to the list.
                products.Add(appsData.FirstOrDefault(a => a.Name.Equals(product.Name, StringComparison.OrdinalIgnoreCase)));
            }
        }

        return products;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Strings are refreshed on every Loaded event. _loaded only records that the first load
        // has happened.
        LocalizeStrings();
        if (_loaded)
        {
            return;
        }
        _loaded = true;
    }

    private void LocalizeStrings()
    {
        TitleText.Text = localization.PackageSelectionPage_MainText;

        cancel.Content = localization.Button_Cancel; 
        back.Content = localization.Button_Back; 

        // Uses the same label format as OnCheckboxUpdate, with the most recent SelectedNumber.
        next.Content = $"{localization.Button_Install} ({SelectedNumber} {localization.Button_Selected})";
    }

    private void BindCallbacks()
    {
        TitleText.SizeChanged += TitleText_SizeChanged;
    }

    private void TitleText_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var actualWidth = TitleText.ActualWidth;
        // Places the device name 10 units past the title's rendered width, so it follows the title
        // when the localized text changes length.
        DeviceName.Margin = new Thickness(actualWidth + 10, 0, 0, 0);
    }
    


    private void cancel_Action()
    {
        // The *_Action wrappers let the custom buttons' parameterless actions reuse the click
        // handlers. The null sender and event args are not read.
        cancel_Click(null, null);
    }

    private void cancel_Click(object sender, RoutedEventArgs e)
    {
        NavigationService.Navigate(new CancelPage(this));
    }

    private void back_Action()
    {
        back_Click(null, null);
    }

    private void back_Click(object sender, RoutedEventArgs e)
    {
        NavigationService.Navigate(new ConnectDevicePage());
    }

    private void next_Action()
    {
        next_Click(null, null);
    }

    private void next_Click(object sender, RoutedEventArgs e)
    {

        // The selection is read at click time, so InstallingPage receives the boxes checked at
        // that moment.
        NavigationService.Navigate(new InstallingPage(GetSelectedApps(), _urlToOpen));
    }
}
