/*
 * Start page whose texts are filled from localized resources on every load, with a title font that
 * is shrunk until the title fits its set width; the start handler navigates to the EULA page.
 */
using System.Windows;
using System.Windows.Controls;
using UIApplication.Views.Utils;
using UIApplication.assets.localization;

namespace UIApplication.Views
{
    public partial class StartPage : Page
    {
        bool _loaded = false;

        public StartPage()
        {
            InitializeComponent();
            BindCallbacks();
        }

        private void start_Click(object sender, RoutedEventArgs e) => this.NavigateTo("EULAPage.xaml");

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs before the _loaded check, so the strings are refreshed on every load, not
            // only the first.
            LocalizeStrings();

            if (_loaded)
                return;

            _loaded = true;
        }

        private void LocalizeStrings()
        {
            TitleText.Text = localization.StartScreen_MainText;
            Description.Text = localization.StartScreen_Description;
            StartInstallation.Text = localization.StartScreen_StartInstallation;
        }

        private void BindCallbacks()
        {
            TitleText.SizeChanged += TitleText_SizeChanged;
        }

        private void TitleText_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each decrement can resize the text and raise this event again, shrinking one unit
            // per pass until it fits; an unset Width (NaN) makes this false.
            if(TitleText.ActualWidth > TitleText.Width)
                TitleText.FontSize--;
        }
    }
}
