/*
 * Shows a localized RTF legal notice in a rich text box and ties the Next button's enabled state
 * to an agreement checkbox. The constructor builds the checkbox on the canvas, binds the three
 * buttons' actions and registers five controls with a keyboard navigator. OnPreviewKeyDown routes
 * Tab, Shift+Tab, Enter and Space to that navigator. Strings are re-localized on every Loaded
 * event, but the notice file is read only on the first one, through ErrorHandlingUtils. Cancel,
 * Back and Next navigate to other pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using UIApplication.Views.Utils;

namespace UIApplication.Views
{
    /// <summary>
    /// Interaction logic for LegalNoticePage.xaml
    /// </summary>
    public partial class LegalNoticePage : Page
    {
        private const string LegalNotice_Prefix = "pack://application:,,,/assets/legalNotice/";
        private const string LegalNotice_Suffix = ".RTF";

        private Utils.CustomCheckboxSmall ConfirmationCheckbox;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private bool _loaded = false;

        private Utils.KeyboardNavigator _KeyboardNavigator;

        public LegalNoticePage()
        {
            this.InitializeComponent();
            CreateCheckbox();

            cancel.SetAction(cancel_Action);
            back.SetAction(back_Action);
            next.SetAction(next_Action);

            // The order of the AddItem calls sets the Tab order: text box, checkbox, Cancel, Back,
            // Next.
            _KeyboardNavigator = new Utils.KeyboardNavigator(_focusPlaceholder);
            _KeyboardNavigator.AddItem(legal_notice_textbox);
            _KeyboardNavigator.AddItem(ConfirmationCheckbox);
            _KeyboardNavigator.AddItem(cancel);
            _KeyboardNavigator.AddItem(back);
            _KeyboardNavigator.AddItem(next);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {

            if (e.Key == Key.Tab)
            {
                // Modifiers is compared for equality, so Shift held together with another modifier
                // such as Ctrl is treated as a plain Tab.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // Handle Shift + Tab press

                    _KeyboardNavigator.Previous();
                }
                else
                {
                    _KeyboardNavigator.Next();
                }

                // Marking the key handled stops WPF's own focus traversal, so the navigator alone
                // decides where focus goes.
                e.Handled = true;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                // Enter and Space trigger the navigator's current item and are marked handled.
                // Other keys pass through untouched.
                _KeyboardNavigator.Action();

                e.Handled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs before the guard, so the texts are refreshed on every Loaded event, such
            // as when the page is shown again. Only the file load is one-shot.
            LocalizeStrings();

            if (_loaded)
            {
                return;
            }

            _loaded = true;

            // LoadLegalNotice reports failure by throwing LegalNoticeLoadingException. Execute
            // receives the navigation service along with it.
            Models.Utils.ErrorHandlingUtils.Execute(LoadLegalNotice, this.NavigationService);
        }

        private void CreateCheckbox()
        {
            ConfirmationCheckbox = new Utils.CustomCheckboxSmall(assets.localization.localization.LegalNoticePage_AgreeCheckboxText, ref canvasRoot, false);
            // The coordinates are positions on canvasRoot.
            ConfirmationCheckbox.SetCheckboxPosition(104, 465);
            ConfirmationCheckbox.SetFont((FontFamily)this.FindResource("Poppins"));
            ConfirmationCheckbox.AddActionCallback(this.OnCheckboxUpdate);
        }

        private void LoadLegalNotice()
        {
            try
            {
                Logger.Trace("Loading Legal Notice...");

                var src = LegalNotice_Prefix + assets.localization.localization.LegalNoticePage_FileName + LegalNotice_Suffix;

                var resourceStream = Application.GetResourceStream(new Uri(src, UriKind.Absolute));
                // If no stream is returned, loading is skipped without an error and the box stays
                // empty. Only exceptions reach the catch.
                if (resourceStream != null)
                {
                    TextRange textRange = new TextRange(legal_notice_textbox.Document.ContentStart, legal_notice_textbox.Document.ContentEnd);

                    using (resourceStream.Stream)
                    {
                        textRange.Load(resourceStream.Stream, DataFormats.Rtf);
                    }

                    // These are applied after Load over the whole range, so they override the font
                    // size and family set in the RTF.
                    textRange.ApplyPropertyValue(TextElement.FontSizeProperty, 14.0);
                    textRange.ApplyPropertyValue(TextElement.FontFamilyProperty, (FontFamily)this.FindResource("Poppins"));
                }
            }
            catch (Exception e)
            {
                Logger.Fatal($"Failed to load Legal Notice file with exception: {e}");
                // The original exception is only logged. The thrown exception carries no inner
                // exception.
                throw new Models.Utils.LegalNoticeLoadingException();
            }
        }

        private void OnCheckboxUpdate() {
            // This runs on each checkbox change, so Next is enabled only while the agreement box
            // is checked.
            next.IsEnabled = ConfirmationCheckbox.IsChecked();
        }

        private void LocalizeStrings()
        {
            TitleText.Text = assets.localization.localization.LegalNoticePage_MainText;

            ConfirmationCheckbox.SetText(assets.localization.localization.LegalNoticePage_AgreeCheckboxText);

            cancel.Content = assets.localization.localization.Button_Cancel;
            back.Content = assets.localization.localization.Button_Back;
            next.Content = assets.localization.localization.Button_Next;
        }

        /// <summary>
        /// These wrappers let SetAction and the keyboard navigator reuse the click handlers,
        /// passing null sender and args, which the handlers ignore.
        /// </summary>
        private void cancel_Action() { cancel_Click(null, null); }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new CancelPage(this));
        }

        private void back_Action() { back_Click(null, null); }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            this.NavigateTo("EULAPage.xaml");
        }

        private void next_Action() { next_Click(null, null); }

        private void next_Click(object sender, RoutedEventArgs e)
        {
            this.NavigateTo("ConnectDevicePage.xaml");
        }
    }
}
