/*
 * Builds a large check box from four loose elements (a rounded rectangle, a checkmark image, a
 * title and a description) and places them straight onto a caller-supplied Canvas. All four
 * elements share one set of mouse handlers. A left press arms IsMouseDown, and the matching
 * release toggles the checked state, restyles the box and runs each registered callback. The
 * Tabbable methods call those same handlers with null arguments, so keyboard navigation takes the
 * mouse's path. A mandatory box is built checked and muted, and every handler returns at once for
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System;
using UIApplication.assets.localization;
using System.Collections.Generic;
using static UIApplication.Windows.StringHelper;

namespace UIApplication.Views.Utils
{
    /// <summary>
    /// Interaction logic for CustomCheckboxLarge.xaml
    /// </summary>
    public partial class CustomCheckboxLarge : UserControl, Tabbable
    {
        /// <summary>
        /// Returned by IsChecked. It is set true at build time for a mandatory box and otherwise
        /// flipped only by an armed left-button release.
        /// </summary>
        private bool IsCheckboxClicked = false;
        /// <summary>
        /// A left press arms this, and a release or any element's MouseLeave clears it. A release
        /// therefore toggles only if no leave event came between it and the press.
        /// </summary>
        private bool IsMouseDown = false;
        private bool IsMandatory = false;
        public string Name { get; set; }
        private string? licenseType = "";
        private BitmapImage CheckboxCheckmark = new BitmapImage();
        private BitmapImage CheckboxHoverCheckmark = new BitmapImage();
        private Rectangle CheckboxBackground = new Rectangle();
        private Image CheckboxImage = new Image();
        private TextBlock CheckboxTitle = new TextBlock();
        private TextBlock CheckboxDescription = new TextBlock();
        private List<Action> UpdateCallbacks = new List<Action>();

        /// <summary>
        /// The checkmark bitmaps are loaded before GenerateCheckbox because a mandatory box shows
        /// the checkmark at once. The elements go onto the passed canvas, not into this control, so
        /// SetCheckboxPosition must place them afterwards.
        /// </summary>
        public CustomCheckboxLarge(string name, string description, ref Canvas canvas, Version? version, Version? installedVersion, string? licenseType, bool isMandatory = false)
        {
            var checkmarkResourceUri = new Uri("pack://application:,,,/assets/img/ProgressCheckmark.png", UriKind.Absolute);
            var hoverCheckmarkResourceUri = new Uri("pack://application:,,,/assets/img/CheckmarkHover.png", UriKind.Absolute);
            CheckboxCheckmark = new BitmapImage(checkmarkResourceUri);
            CheckboxHoverCheckmark = new BitmapImage(hoverCheckmarkResourceUri);
            this.licenseType = licenseType;
            this.Name = name;
            InitializeComponent();
            GenerateCheckbox(name, description, ref canvas, version, installedVersion, licenseType, isMandatory);
        }

        public bool IsMandatoryBox()
        {
            return IsMandatory;
        }

        public void FocusObject()
        {
            // Replays a hover and a left press, so the outline shows and the box is armed. The
            // next PerformAction then acts as a release and toggles it.
            OnMouseEnter(null, null);
            OnMouseLeftButtonDown(null, null);
        }
        public void PerformAction()
        {
            // The release toggles the armed box, and the press re-arms it, so repeated calls keep
            // toggling. For example, starting unchecked, FocusObject followed by two PerformAction
            // calls gives checked, then unchecked.
            OnMouseLeftButtonUp(null, null);
            OnMouseLeftButtonDown(null, null);
        }
        public void UnfocusObject()
        {
            // Leaving also disarms the box. The first PerformAction after this only re-arms it,
            // and the second one toggles.
            OnMouseLeave(null, null);
        }

        public bool IsChecked()
        {
            return IsCheckboxClicked;
        }

        public void SetCheckboxPosition(int X, int Y)
        {
            // Offsets are measured from (X, Y), which is the title's top-left corner. The 20x20
            // box sits 15 below it, the 13x9 image is inset 4 and 6 so it sits roughly centred in
            // the box, and the description starts 22 down. For example, (10, 100) puts the box at
            // (10, 115), the image at (14, 121), the title at (40, 100) and the description at
            // (40, 122).
            CheckboxBackground.Margin = new Thickness(X, Y + 15, 0, 0);
            CheckboxImage.Margin = new Thickness(X + 4, Y + 15 + 6, 0, 0);
            CheckboxTitle.Margin = new Thickness(X + 30, Y, 0, 0);
            CheckboxDescription.Margin = new Thickness(X + 30, Y + 22, 0, 0);
        }

        public void AddActionCallback(Action callback)
        {
            UpdateCallbacks.Add(callback);
        }
        public void SetFont(System.Windows.Media.FontFamily font)
        {
            CheckboxTitle.FontFamily = font;
            CheckboxDescription.FontFamily = font;
        }
        private void GenerateCheckbox(string? name, string? description, ref Canvas canvas, Version? version, Version? installedVersion, string? licenseType, bool isMandatory = false)
        {
            IsMandatory = isMandatory;

            // Create a background rectangle with a white fill
            CheckboxBackground = new Rectangle()
            {
                Width = 20,
                Height = 20,
                RadiusX = 5, // Set the horizontal radius for rounded corners
                RadiusY = 5, // Set the vertical radius for rounded corners
                Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 161, 181)),
                StrokeThickness = 0,
            };
            CheckboxBackground.MouseEnter += OnMouseEnter;
            CheckboxBackground.MouseLeave += OnMouseLeave;
            CheckboxBackground.MouseLeftButtonDown += OnMouseLeftButtonDown;
            CheckboxBackground.MouseLeftButtonUp += OnMouseLeftButtonUp;

            CheckboxImage = new Image    {
                Width = 13,
                Height = 9
            };
            CheckboxImage.MouseEnter += OnMouseEnter;
            CheckboxImage.MouseLeave += OnMouseLeave;
            CheckboxImage.MouseLeftButtonDown += OnMouseLeftButtonDown;
            CheckboxImage.MouseLeftButtonUp += OnMouseLeftButtonUp;

            CheckboxTitle = new TextBlock()
            {
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Width = 752,
                Height = 30,
            };
            CheckboxTitle.MouseEnter += OnMouseEnter;
            CheckboxTitle.MouseLeave += OnMouseLeave;
            CheckboxTitle.MouseLeftButtonDown += OnMouseLeftButtonDown;
            CheckboxTitle.MouseLeftButtonUp += OnMouseLeftButtonUp;
            Run titleRun = new Run();
            // The name run always ends with " - ", even when no version or license run follows it.
            titleRun.Text = name + " - ";

            if (isMandatory)
                titleRun.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(198, 206, 207));
            else
                titleRun.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

            CheckboxTitle.Inlines.Add(titleRun);

            // Version Number at the end
            if (version != null)
            {
                Run versionRun = new Run();
                if (installedVersion == null || installedVersion.ToString() == "0.0.0.0")
                {
                    versionRun = CreateRun($"[{RemoveVersionBuild(version.ToString())}]");
                }
                else
                {
                    if (version!.CompareTo(installedVersion) != 0)
                    {
                        versionRun = CreateRun($"[{RemoveVersionBuild(version.ToString())} ({localization.Version_Installed} {RemoveVersionBuild(installedVersion.ToString())})]");
                    }
                    else
                    {
                        versionRun = CreateRun($"[{RemoveVersionBuild(version.ToString())}]");
                    }
                }

                // Set color based on its mandatory state
                versionRun.Foreground = isMandatory
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(198, 206, 207))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

                CheckboxTitle.Inlines.Add(versionRun);
            }

            // A non-empty license type is appended last through CreateRun with "#FFB14C", whatever
            // the mandatory state.
            if (!string.IsNullOrEmpty(licenseType))
            {
                Run licenseRun = CreateRun($" {licenseType}", "#FFB14C");
                CheckboxTitle.Inlines.Add(licenseRun);
            }

            CheckboxDescription = new TextBlock()
            {
                FontSize = 12,
                Width = 700,
                Height = 50,
                TextWrapping = TextWrapping.WrapWithOverflow,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
            };
            CheckboxDescription.MouseEnter += OnMouseEnter;
            CheckboxDescription.MouseLeave += OnMouseLeave;
            CheckboxDescription.MouseLeftButtonDown += OnMouseLeftButtonDown;
            CheckboxDescription.MouseLeftButtonUp += OnMouseLeftButtonUp;
            CheckboxDescription.Text = description;

            // A mandatory box starts checked, with the checkmark shown and RGB(198, 206, 207)
            // brushes. Because every handler returns early for it, this look and IsChecked() ==
            // true never change.
            if (IsMandatory)
            {
                CheckboxBackground.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(198, 206, 207));
                CheckboxImage.Source = CheckboxCheckmark;
                CheckboxTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(198, 206, 207));
                CheckboxDescription.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(198, 206, 207));

                IsCheckboxClicked = true;
            }

            // The image is added after the rectangle, so at equal Z-index it is drawn above it.
            canvas.Children.Add(CheckboxBackground);
            canvas.Children.Add(CheckboxImage);
            canvas.Children.Add(CheckboxTitle);
            canvas.Children.Add(CheckboxDescription);
        }

        private void OnMouseEnter(object? sender, MouseEventArgs? e)
        {
            if (IsMandatory)
                return;

            // Pins each TextBlock's Width to its current rendered width before the outline
            // appears.
            CheckboxTitle.Width = CheckboxTitle.ActualWidth;
            CheckboxDescription.Width = CheckboxDescription.ActualWidth;
            // Hover draws the 2-unit outline. An unchecked box previews the hover checkmark, while
            // a checked box keeps its real one.
            CheckboxBackground.StrokeThickness = 2;
            if (IsCheckboxClicked == false)
                CheckboxImage.Source = CheckboxHoverCheckmark;
        }
        private void OnMouseLeave(object? sender, MouseEventArgs? e)
        {
            if (IsMandatory)
                return;

            // Clears the outline and the armed press. Only an unchecked box loses its image.
            CheckboxBackground.StrokeThickness = 0;
            IsMouseDown = false;
            if (IsCheckboxClicked == false)
                CheckboxImage.Source = null;
        }
        private void OnMouseLeftButtonDown(object? sender, MouseButtonEventArgs? e)
        {
            if (IsMandatory)
                return;

            IsMouseDown = true;
        }
        private void OnMouseLeftButtonUp(object? sender, MouseButtonEventArgs? e)
        {
            if (IsMandatory)
                return;

            // An unarmed release is ignored. An armed one flips the state: an unchecked box
            // becomes checked with the RGB(0, 161, 181) fill and checkmark, and a checked box goes
            // back to white with no image.
            if (IsMouseDown == true)
            {
                IsMouseDown = false;
                if (IsCheckboxClicked == false)
                {
                    IsCheckboxClicked = true;
                    CheckboxBackground.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 161, 181));
                    CheckboxImage.Source = CheckboxCheckmark;
                }
                else
                {
                    IsCheckboxClicked = false;
                    CheckboxBackground.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    CheckboxImage.Source = null;
                }

                // Callbacks run in the order they were added, after the new state and look are
                // set, so IsChecked() inside them already returns the new value.
                foreach (var callback in UpdateCallbacks)
                {
                    callback();
                }
            }
        }
    }
}
