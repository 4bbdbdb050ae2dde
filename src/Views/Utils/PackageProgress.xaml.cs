/*
 * Draws one app's install-progress row onto a Canvas supplied by the caller. The constructor adds
 * a ring, a state icon, a spinner and two text blocks to that canvas, then subscribes to the
 * AppData's PropertyChanged. When InstallationState changes, the handler moves to the UI thread.
 * SetState then picks the icon, localized status text, colour, and whether the spinner or the icon
 * shows. SetPosition places the parts. The status text is offset by the measured width of the
 * name, so calling SetFont after a state is shown leaves the old offset until the next state
 * change.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using UIApplication.Models.Installer;
using System.ComponentModel;

namespace UIApplication.Views.Utils
{
    public partial class PackageProgress : UserControl
    {
        private string NameString;
        private Image OptionImage;
        private Image OptionSpinner;
        private TextBlock OptionName;
        private TextBlock OptionState;
        private Ellipse OptionCircle;
        /// <summary>
        /// Holds the enum's default value until the first SetState call. MoveToNextState steps
        /// through the enum's declaration order.
        /// </summary>
        private InstallationState CurrentState;
        private static readonly Color ColorWorkingState = Color.FromRgb(255, 177, 76);
        private static readonly Color ColorDoneState = Color.FromRgb(81, 226, 244);
        private static readonly Color ColorFailedState = Color.FromRgb(255, 47, 47);
        private AppData appData;


        /// <summary>
        /// The canvas is only added to, never reassigned. GenerateOption must run before the
        /// subscription, because a state change touches the controls it creates.
        /// </summary>
        public PackageProgress(AppData app, ref Canvas canvas)
        {
            InitializeComponent();

            GenerateOption(app.Name, ref canvas);
            appData = app;
            appData.PropertyChanged += AppData_StateChanged;
        }

        public void SetFont(FontFamily font)
        {
            this.OptionName.FontFamily = font;
            this.OptionState.FontFamily = font;
        }
        public void SetPosition(int X, int Y)
        {
            // Example: SetPosition(10, 20) puts the ring at (10,20), the icon at (26,20) and both
            // texts at (55,24). The icon's +16 offset lasts only until SetProgressImage snaps it
            // onto the ring. The status text moves right by the name's width on the next state
            // change.
            this.OptionCircle.Margin = new Thickness(X, Y, 0, 0);
            this.OptionImage.Margin = new Thickness(X + 16, Y, 0, 0);
            this.OptionName.Margin = new Thickness(X + 45, Y + 4, 0, 0);
            this.OptionState.Margin = new Thickness(X + 45, Y + 4, 0, 0);
            this.OptionSpinner.Margin = new Thickness(X, Y, 0, 0);
        }

        public string GetName()
        {
            return NameString;
        }

        public InstallationState GetCurrentState()
        {
            return CurrentState;
        }

        /// <summary>
        /// Stops only at Done. Other states advance to the next declared value. Past the last
        /// declared state, CurrentState still changes, but SetStateValues matches no case and the
        /// visuals stay the same.
        /// </summary>
        public void MoveToNextState()
        {
            if (CurrentState == InstallationState.Done)
                return;

            CurrentState++;
            SetState(CurrentState);
        }

        private void SetProgressImage(string uri)
        {
            Uri source = new Uri(uri, UriKind.Absolute);
            this.OptionImage.Source = new BitmapImage(source);
            this.OptionImage.Margin = this.OptionCircle.Margin;
        }

        private void SetProgressState(string text, Color color)
        {
            // Adds " - " when there is status text and removes it when there is none. The EndsWith
            // checks keep repeated calls from doubling or over-trimming it. Example: "Driver" with
            // "Pending" becomes "Driver - ".
            string SEPARATOR = " - ";
            // Add or remove the space when text is empty or not
            if (text != "")
            {
                if (!OptionName.Text.EndsWith(SEPARATOR))
                {
                    OptionName.Text += SEPARATOR;
                    OptionName.UpdateLayout();
                }
            }
            else
            {
                if (OptionName.Text.EndsWith(SEPARATOR))
                {
                    OptionName.Text = OptionName.Text.Substring(0, OptionName.Text.Length - SEPARATOR.Length);
                }
            }

            // Forces a measure so ActualWidth reflects the changed name text before it is used for
            // the offset. Without it, the width could be stale, or 0 before the first layout.
            OptionName.UpdateLayout();

            // Move separator after resizing Name
            Thickness Align = this.OptionName.Margin;
            Align.Left += OptionName.ActualWidth;
            this.OptionState.Margin = Align;

            this.OptionState.Text = text;
            // The colour goes to both the status text and this control's own Foreground.
            this.OptionState.Foreground = this.Foreground = new SolidColorBrush(color);
        }

        private void SetStateValues(InstallationState state)
        {
            string Picture = "";
            string Status = "";
            Color StatusColor = new Color();
            bool gotMatch = true;

            switch (state)
            {
                case InstallationState.Pending:
                    // Pending hides both the spinner and the icon, so only the ring shows.
                    Picture = "pack://application:,,,/assets/img/ProgressFirst.png"; Status = UIApplication.assets.localization.localization.InstallationPage_Progress_Pending; StatusColor = ColorWorkingState; OptionSpinner.Visibility = Visibility.Hidden; OptionImage.Visibility = Visibility.Hidden; break;
                case InstallationState.Downloading:
                    Picture = "pack://application:,,,/assets/img/ProgressSecond.png"; Status = UIApplication.assets.localization.localization.InstallationPage_Progress_Downloading; StatusColor = ColorWorkingState; OptionSpinner.Visibility = Visibility.Visible; OptionImage.Visibility = Visibility.Hidden; break;
                case InstallationState.InProgress:
                    Picture = "pack://application:,,,/assets/img/ProgressThird.png"; Status = UIApplication.assets.localization.localization.InstallationPage_Progress_InProgress; StatusColor = ColorWorkingState; OptionSpinner.Visibility = Visibility.Visible; OptionImage.Visibility = Visibility.Hidden; break;

                case InstallationState.Done:
                    Picture = "pack://application:,,,/assets/img/ProgressDone.png"; Status = UIApplication.assets.localization.localization.InstallationPage_Progress_Done; StatusColor = ColorDoneState; OptionSpinner.Visibility = Visibility.Hidden; OptionImage.Visibility = Visibility.Visible; break;
                case InstallationState.Failed:
                    Picture = "pack://application:,,,/assets/img/ProgressFailed.png"; Status = UIApplication.assets.localization.localization.InstallationPage_Progress_Failed; StatusColor = ColorFailedState; OptionSpinner.Visibility = Visibility.Hidden; OptionImage.Visibility = Visibility.Visible; break;

                // With an empty picture, SetProgressImage is skipped, so the previous icon source
                // stays, though hidden.
                case InstallationState.Cancelling:
                    Picture = ""; Status = UIApplication.assets.localization.localization.InstallationPage_Progress_Cancelling; StatusColor = ColorWorkingState; OptionSpinner.Visibility = Visibility.Visible; OptionImage.Visibility = Visibility.Hidden; break;
                case InstallationState.Cancelled:
                    Picture = "pack://application:,,,/assets/img/ProgressCancelled.png"; Status = UIApplication.assets.localization.localization.InstallationPage_Progress_Cancelled; StatusColor = ColorWorkingState; OptionSpinner.Visibility = Visibility.Hidden; OptionImage.Visibility = Visibility.Visible; break;

                // Uninstalling and Uninstalled reuse the cancelled image.
                case InstallationState.Uninstalling:
                    Picture = "pack://application:,,,/assets/img/ProgressCancelled.png"; Status = UIApplication.assets.localization.localization.InstallationPage_Progress_Uninstalling; StatusColor = ColorWorkingState; OptionSpinner.Visibility = Visibility.Visible; OptionImage.Visibility = Visibility.Hidden; break;
                case InstallationState.Uninstalled:
                    Picture = "pack://application:,,,/assets/img/ProgressCancelled.png"; Status = UIApplication.assets.localization.localization.InstallationPage_Progress_Uninstalled; StatusColor = ColorWorkingState; OptionSpinner.Visibility = Visibility.Hidden; OptionImage.Visibility = Visibility.Visible; break;
                // Unlisted states leave every visual unchanged.
                default: gotMatch = false; break;
            }

            if (gotMatch)
            {
                if (Picture != "")
                    SetProgressImage(Picture);
                SetProgressState(Status, StatusColor);
            }
        }

        /// <summary>
        /// CurrentState is stored even when SetStateValues finds no matching case.
        /// </summary>
        public void SetState(InstallationState state)
        {
            CurrentState = state;
            SetStateValues(state);
        }

        private void GenerateOption(string name, ref Canvas canvas)
        {
            NameString = name;

            //Generate state icon
            OptionImage = new Image();
            OptionImage.Height = 32;
            OptionImage.Width = 32;
            OptionImage.Stretch = Stretch.Fill;
            // An empty bitmap stands in until the first state sets a real image.
            OptionImage.Source = new BitmapImage();

            // Generate spinner
            OptionSpinner = new Image();
            OptionSpinner.Height = 32;
            OptionSpinner.Width = 32;
            OptionSpinner.Stretch = Stretch.Fill;
            OptionSpinner.Source = new BitmapImage(new Uri("pack://application:,,,/assets/img/spinner.png"));
            OptionSpinner.Visibility = Visibility.Hidden;
            // The animation starts while the spinner is hidden and repeats forever. States only
            // toggle its visibility.
            StartSpinAnimation();

            //Generate the name
            OptionName = new TextBlock();
            OptionName.FontSize = 16;
            OptionName.FontWeight = FontWeights.Bold;
            OptionName.Foreground = Brushes.White;
            OptionName.Text = name;

            //Generate the State text
            OptionState = new TextBlock();
            OptionState.Text = "";
            // The white brush assigned a few lines below replaces this one. The state text is
            // white until SetProgressState colours it.
            OptionState.Foreground = new SolidColorBrush(Color.FromRgb(255, 177, 76));
            OptionState.FontSize = 16;
            OptionState.FontWeight = FontWeights.Bold;
            OptionState.Foreground = Brushes.White;

            //Generate the state circle
            OptionCircle = new Ellipse();
            OptionCircle.Width = 32;
            OptionCircle.Height = 32;
            OptionCircle.Fill = Brushes.Transparent;
            OptionCircle.StrokeThickness = 2;
            OptionCircle.Stroke = Brushes.White;

            // Add items to canvas 
            canvas.Children.Add(OptionCircle);
            canvas.Children.Add(OptionImage);
            canvas.Children.Add(OptionName);
            canvas.Children.Add(OptionState);
            canvas.Children.Add(OptionSpinner);
        }

        private void StartSpinAnimation()
        {
            RotateTransform spinnerRotation = new RotateTransform();
            OptionSpinner.RenderTransform = spinnerRotation;
            // Centres the rotation so the spinner turns in place, not around its top-left corner.
            OptionSpinner.RenderTransformOrigin = new Point(0.5, 0.5);

            DoubleAnimation spinAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(1)
            };

            Storyboard spinStoryboard = new Storyboard();
            spinStoryboard.Children.Add(spinAnimation);

            Storyboard.SetTarget(spinAnimation, OptionSpinner);
            // The path resolves because RenderTransform was set to a RotateTransform just above.
            Storyboard.SetTargetProperty(spinAnimation, new PropertyPath("RenderTransform.Angle"));

            spinStoryboard.RepeatBehavior = RepeatBehavior.Forever;

            spinStoryboard.Begin();
        }

        private void AppData_StateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the AppData are ignored.
            if (e.PropertyName == nameof(AppData.InstallationState))
            {
                // PropertyChanged may be raised off the UI thread. Invoke marshals the update and
                // blocks the raising thread until it finishes.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SetState(appData.InstallationState);
                }));
            }
        }
    }
}
