/*
 * Shows a license agreement page: on first load it reads a localized RTF resource into the rich
 * text box and restyles it, and it keeps the Next button enabled only while the agreement checkbox
 * is ticked. The constructor builds the checkbox first, then registers the text box, checkbox and
 * three buttons with a keyboard navigator. Tab, Shift+Tab, Space and Enter then move between and
 * trigger those items instead of using default WPF focus handling. Button actions run through the
 * click handlers, which navigate to the next, previous or cancel page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using UIApplication.assets.localization;
using UIApplication.Models.Utils;
using UIApplication.Views.Utils;

namespace UIApplication.Views
{
    /// <summary>
    /// EULAPage.xaml wrapper code
    /// </summary>
    public partial class EULAPage : Page
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		// paths to the EULA files in the assembly
		private const string EULA_Prefix = @"pack://application:,,,/assets/eula/";
		/// <summary>
		/// The localized file name goes between the prefix and this suffix, so each language
		/// resolves to its own RTF resource.
		/// </summary>
		private const string EULA_Suffix = @".RTF";

		private CustomCheckboxSmall ConfirmationCheckbox;
		/// <summary>
		/// Stops the EULA from being loaded again when Loaded fires more than once, such as after
		/// navigating back; strings are still relocalized on every load.
		/// </summary>
		private bool _loaded = false;
		private KeyboardNavigator _KeyboardNavigator;

        public EULAPage()
        {
            InitializeComponent();
            BindCallbacks();
            CreateCheckbox();

            cancel.SetAction(cancel_Action);
            back.SetAction(back_Action);
            next.SetAction(next_Action);

            // Registration order sets the Tab cycle order, and CreateCheckbox must run first so
            // ConfirmationCheckbox is not null here.
            _KeyboardNavigator = new KeyboardNavigator(_focusPlaceholder);
            _KeyboardNavigator.AddItem(eula_textbox);
            _KeyboardNavigator.AddItem(ConfirmationCheckbox);
            _KeyboardNavigator.AddItem(cancel);
            _KeyboardNavigator.AddItem(back);
            _KeyboardNavigator.AddItem(next);
        }

        /// <summary>
        /// Marks these keys handled so WPF's own focus movement and button activation do not also
        /// run; all other keys pass through untouched.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if(e.Key == Key.Tab)
            {
                // Equality means Shift alone counts, so Ctrl+Shift+Tab moves forward.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    _KeyboardNavigator.Previous();
                }
                else
                {
                    _KeyboardNavigator.Next();
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Space || e.Key == Key.Enter)
            {
                _KeyboardNavigator.Action();
                e.Handled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LocalizeStrings();
            if (!_loaded)
            {
                _loaded = true;
                // A load failure reaches ErrorHandlingUtils as EULALoadingException, along with
                // the page's NavigationService.
                ErrorHandlingUtils.Execute(LoadEULA, NavigationService);
            }
        }

        private void CreateCheckbox()
        {
            ConfirmationCheckbox = new CustomCheckboxSmall(localization.EULAPage_AgreeCheckboxText, ref canvasRoot);
            ConfirmationCheckbox.SetCheckboxPosition(X: 104, Y: 465);
            ConfirmationCheckbox.SetFont((FontFamily)FindResource("Poppins"));
            // Keeps Next's enabled state in step with the checkbox.
            ConfirmationCheckbox.AddActionCallback(OnCheckboxUpdate);
        }

        /// <summary>
        /// Load the contents of the EULA file
        /// </summary>
		private void LoadEULA()
        {
			try
			{
				Logger.Trace($"Loading EULA...");

                Uri temp = new Uri(EULA_Prefix + localization.EULAPage_FileName + EULA_Suffix, UriKind.Absolute);
                var streaminfo = Application.GetResourceStream(temp);

                // A null resource stream leaves the text box unchanged.
                if (streaminfo != null)
                {
                    // The range spans the whole document, so Load replaces any existing content.
                    var textRange = new TextRange(eula_textbox.Document.ContentStart, eula_textbox.Document.ContentEnd);
                    // Load the EULA at runtime as an embedded resource
                    using (System.IO.Stream stream = streaminfo.Stream)
                    {
                        textRange.Load(stream, DataFormats.Rtf);
                    }

					// Applied after loading, so this size and font override whatever the RTF
					// specified across the entire text.
					textRange.ApplyPropertyValue(TextElement.FontSizeProperty, 14d);
					textRange.ApplyPropertyValue(TextElement.FontFamilyProperty, (FontFamily)FindResource("Poppins"));
				}
			}
            catch (Exception e)
			{
                // Any exception, from resource lookup or RTF parsing, is logged in full and
                // replaced by EULALoadingException, which carries no inner exception.
                Logger.Fatal($"Loading EULA file failed with exception: {e}");
				throw new EULALoadingException();
			}
        }

        private void OnCheckboxUpdate()
        {
            next.IsEnabled = ConfirmationCheckbox.IsChecked();
        }

        /// <summary>
        /// Localizes strings on the page.
        /// </summary>
        private void LocalizeStrings()
        {
            TitleText.Text = localization.EULAPage_MainText;
            // Set again here even though the constructor already passed this text, so the label
            // follows the current localization on each load.
            ConfirmationCheckbox.SetText(localization.EULAPage_AgreeCheckboxText);
            cancel.Content = localization.Button_Cancel;
            back.Content = localization.Button_Back;
            next.Content = localization.Button_Next;
        }

        /// <summary>
        /// These wrappers let button actions and keyboard activation reuse the click handlers,
        /// passing nulls because the handlers ignore sender and arguments.
        /// </summary>
        private void next_Action()
        {
            next_Click(null, null);
        }

        private void next_Click(object sender, RoutedEventArgs e)
        {
            NavigationExtension.NavigateTo(this, "LegalNoticePage.xaml");
        }

        private void back_Action()
        {
            back_Click(null, null);
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            NavigationExtension.NavigateTo(this, "StartPage.xaml");
        }

        private void cancel_Action()
        {
            cancel_Click(null, null);
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
           // The cancel page receives this page instance.
           NavigationService.Navigate(new CancelPage(this));
        }

        private void BindCallbacks()
        {
            TitleText.SizeChanged += TitleText_SizeChanged;
        }

        /// <summary>
        /// Shrinks the title by one point per size change while it is wider than the text box; each
        /// shrink resizes the title and raises this event again until it fits.
        /// </summary>
        private void TitleText_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (TitleText.ActualWidth > eula_textbox.ActualWidth)
            {
                TitleText.FontSize--;
            }
        }
    }
}
