/*
 * Shows the name of a detected device and forwards the device name, app list and URL unchanged to
 * ProductSelectionPage on Next. Cancel opens CancelPage with only this page, so confirming there
 * shuts the application down. Back goes to ConnectDevicePage by its XAML file name.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using UIApplication.Models.Installer;
using UIApplication.Models.Utils;
using UIApplication.Views.Utils;

namespace UIApplication.Views;

public partial class DeviceDetectedPage : Page
{
	private string deviceName;
	private string _urlToOpen;
	private List<AppData> appsData = new List<AppData>();

	internal DeviceDetectedPage(string deviceName, List<AppData> appsData, string urlToOpen)
	{
		InitializeComponent();
		this.deviceName = deviceName;
		this.appsData = appsData;
		_urlToOpen = urlToOpen;

		// A null name leaves the text the markup gives main_text_device_name.
		if (deviceName != null)
		{
			main_text_device_name.Text = deviceName;
		}
	}

	bool _loaded = false;
	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		// Runs before the _loaded check, so the texts are set again each time the page loads, for
		// instance on return from CancelPage.
		LocalizeStrings();

		if (_loaded)
			return;


		_loaded = true;
	}

	private void LocalizeStrings()
	{
		detected.Text = assets.localization.localization.DeviceDetectedPage_MainText;
		description_text.Text = assets.localization.localization.DeviceDetectedPage_Description;

		next.Content = assets.localization.localization.Button_Next;
		cancel.Content = assets.localization.localization.Button_Cancel;
		back.Content = assets.localization.localization.Button_Back;
	}

	private void cancel_Click(object sender, RoutedEventArgs e)
	{
		NavigationService.Navigate(new CancelPage(this));
	}

	private void back_Click(object sender, RoutedEventArgs e)
	{
		this.NavigateTo("ConnectDevicePage.xaml");
	}

	private void next_Click(object sender, RoutedEventArgs e)
	{
		// The ! only silences the nullable warning; a null name is still passed on.
		NavigationService.Navigate(new ProductSelectionPage(deviceName! , appsData, _urlToOpen));
	}
}
