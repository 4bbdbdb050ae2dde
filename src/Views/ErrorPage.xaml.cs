/*
 * Shows an error page for a given error code. On load it sets localized title and button text,
 * then builds a description containing the numeric code followed by a support hyperlink. Clicking
 * the link opens it through the shell, and the close button shuts the program down.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using UIApplication.Models.Utils;

namespace UIApplication.Views
{
    /// <summary>
    /// Interaction logic for ErrorPage.xaml
    /// </summary>
    public partial class ErrorPage : Page
    {
        private static string CUSTOMER_SUPPORT_LINK = "https://support.vendor.example";
		private ErrorCode Code;
		
        public ErrorPage(ErrorCode code)
        {
			this.Code = code;
            InitializeComponent();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            Program.InvokeShutdown();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LocalizeStrings();
        }

		private string FormatMessage(ErrorCode code)
		{
			// Casting to int shows the enum's numeric value, e.g. Error(5) for a member valued 5;
			// the trailing space separates the message from the link added after it.
			string message = $"{assets.localization.localization.ErrorPage_Description}: Error({(int)Code}). {assets.localization.localization.ErrorPage_CSMessage} ";
			return message;
		}

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute makes the system's default handler open the address, and marking the
            // event handled stops the page from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void LocalizeStrings()
        {
            TitleText.Text = assets.localization.localization.ErrorPage_MainTitle;
            close.Content = assets.localization.localization.Button_Close;

            // Clearing first keeps repeated Loaded events from appending the message twice.
            Description.Inlines.Clear();
            Description.Inlines.Add(new Run(FormatMessage(Code)));
            var hyper = new Hyperlink(new Run(assets.localization.localization.ErrorPage_CSLinkText))
            {
                NavigateUri = new Uri(CUSTOMER_SUPPORT_LINK)
            };
            hyper.RequestNavigate += Hyperlink_RequestNavigate;
            Description.Inlines.Add(hyper);
            Description.Inlines.Add(new Run("."));
        }
    }
}
