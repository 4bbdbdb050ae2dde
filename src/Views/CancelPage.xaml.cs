/*
 * Asks the user to confirm cancelling. No returns to the page that opened this one. Yes has two
 * outcomes: with both a return page and an installer it calls CancelInstallation and goes back to
 * that page, otherwise it shuts down the whole application through Program.InvokeShutdown.
 */
using System.Windows;
using System.Windows.Controls;
using NLog;
using UIApplication.assets.localization;
using UIApplication.Models.Installer;
using UIApplication.Models.Utils;

namespace UIApplication.Views;

public partial class CancelPage : Page
{
	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
	private readonly Page _page;
	private readonly Installer _installer;

	public CancelPage(Page page, Installer installer)
	{
		_page = page;
		_installer = installer;
		InitializeComponent();
	}

	/// <summary>
	/// Built without an installer, Yes shuts the application down instead of cancelling.
	/// </summary>
	public CancelPage(Page page) : this(page, null)
	{
	}

	public CancelPage() : this(null, null)
	{
	}

	private void Page_Loaded(object sender, RoutedEventArgs e)
	{
		LocalizeStrings();
	}

	private void LocalizeStrings()
	{
		TitleText.Text = localization.CancelPage_MainText;
		Description.Text = localization.CancelPage_Description;
		No.Content = localization.Button_No;
		Yes.Content = localization.Button_Yes;
	}

	private void No_Click(object sender, RoutedEventArgs e)
	{
		Logger.Trace("User has decided not to cancel installation.");
		// With no page to return to, No leaves the user on this page.
		if (_page != null)
			NavigationService.Navigate(_page);
	}

	private void Yes_Click(object sender, RoutedEventArgs e)
	{
		Logger.Info("User has decided to cancel the installation.");

		if (_installer == null || _page == null)
		{
			Program.InvokeShutdown();
			return;
		}

		_installer.CancelInstallation();
		NavigationService.Navigate(_page);
	}
}
