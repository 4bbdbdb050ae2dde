/*
 * Builds a single-line check box from a rounded rectangle, a checkmark image and a title placed
 * straight onto a caller-supplied Canvas, and toggles it through its own mouse handlers. A left
 * press on any of the three elements arms IsMouseDown. The matching release flips the checked
 * state, restyles the box and runs the registered callbacks. The Tabbable methods call those
 * handlers with null arguments, so keyboard focus and action take the same path. A mandatory box
 * is built checked and muted, and every handler returns at once for it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System;
using System.Collections.Generic;

namespace UIApplication.Views.Utils
{
    /// <summary>
    /// Interaction logic for CustomCheckboxSmall.xaml
    /// </summary>
    public partial class CustomCheckboxSmall : UserControl, Tabbable
    {
        private bool IsCheckboxClicked = false;
        /// <summary>
        /// A press arms this, and a release or any element's leave clears it, so a release toggles
        /// only if no leave came between.
        /// </summary>
        private bool IsMouseDown = false;
        private bool IsMandatory = false;
        private BitmapImage CheckboxCheckmark = new BitmapImage();
        private BitmapImage CheckboxHoverCheckmark = new BitmapImage();
        private Rectangle CheckboxBackground = new Rectangle();
        private Image CheckboxImage = new Image();
        private TextBlock CheckboxTitle = new TextBlock();
        private List<Action> UpdateCallbacks = new List<Action>();
        /// <summary>
        /// The checkmark bitmaps are loaded first because a mandatory box shows one during
        /// GenerateCheckbox. The elements go onto the passed canvas, not into this control.
        /// </summary>
        public CustomCheckboxSmall(string name, ref Canvas canvas, bool isMandatory = false)
        {
            var checkmarkResourceUri = new Uri("pack://application:,,,/assets/img/ProgressCheckmark.png", UriKind.Absolute);
            var hoverCheckmarkResourceUri = new Uri("pack://application:,,,/assets/img/CheckmarkHover.png", UriKind.Absolute);
            CheckboxCheckmark = new BitmapImage(checkmarkResourceUri);
            CheckboxHoverCheckmark = new BitmapImage(hoverCheckmarkResourceUri);
            InitializeComponent();
            GenerateCheckbox(name, ref canvas, isMandatory);
        }

        public bool IsMandatoryBox()
        {
            return IsMandatory;
        }

        public void FocusObject()
        {
            // Simulates a hover plus a press, so the outline shows and the next PerformAction
            // toggles.
            OnMouseEnter(null, null);
            OnMouseLeftButtonDown(null, null);
        }
        public void PerformAction()
        {
            // The release toggles the armed box, and the press re-arms it. For example, starting
            // unchecked, FocusObject followed by two calls gives checked, then unchecked.
            OnMouseLeftButtonUp(null, null);
            OnMouseLeftButtonDown(null, null);
        }
        public void UnfocusObject()
        {
            // Also disarms the box, so the next PerformAction only re-arms it and the one after
            // that toggles.
            OnMouseLeave(null, null);
        }

        public bool IsChecked()
        {
            return IsCheckboxClicked;
        }

        public void AddActionCallback(Action callback)
        {
            UpdateCallbacks.Add(callback);
        }
        public void SetFont(System.Windows.Media.FontFamily font)
        {
            CheckboxTitle.FontFamily = font;
        }
        public void SetText(string text)
        {
            // Replaces the title given at construction; the checked state and look are left
            // unchanged.
            CheckboxTitle.Text = text;
        }

        public void SetCheckboxPosition(int X, int Y)
        {
            // The 13x9 image is inset 4 and 6 so it sits roughly centred in the 20x20 box, and the
            // title is raised 2. For example, (10, 100) puts the box at (10, 100), the image at
            // (14, 106) and the title at (40, 98).
            CheckboxBackground.Margin = new Thickness(X, Y, 0, 0);
            CheckboxImage.Margin = new Thickness(X + 4, Y + 6, 0, 0);
            CheckboxTitle.Margin = new Thickness(X + 30, Y - 2, 0, 0);
        }

        private void GenerateCheckbox(string text, ref Canvas canvas, bool isMandatory = false)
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
                Width = 700,
                Height = 30,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
            };
            CheckboxTitle.MouseEnter += OnMouseEnter;
            CheckboxTitle.MouseLeave += OnMouseLeave;
            CheckboxTitle.MouseLeftButtonDown += OnMouseLeftButtonDown;
            CheckboxTitle.MouseLeftButtonUp += OnMouseLeftButtonUp;
            CheckboxTitle.Text = text;

            // A mandatory box is checked from the start, with RGB(198, 206, 207) on the box and
            // title and the checkmark shown. The early-returning handlers never change this.
            if (IsMandatory)
            {
                CheckboxBackground.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(198, 206, 207));
                CheckboxImage.Source = CheckboxCheckmark;
                CheckboxTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(198, 206, 207));
                IsCheckboxClicked = true;
            }

            // The image is added after the rectangle, so it draws above it.
            canvas.Children.Add(CheckboxBackground);
            canvas.Children.Add(CheckboxImage);
            canvas.Children.Add(CheckboxTitle);
        }

        private void OnMouseEnter(object? sender, MouseEventArgs? e)
        {
            if (IsMandatory)
                return;

            // Shows the outline on hover. An unchecked box previews the hover checkmark, while a
            // checked one keeps its own.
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

            // An unarmed release is ignored. Otherwise the state flips: checked gets the RGB(0,
            // 161, 181) fill and checkmark, and unchecked gets white and no image.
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

                // Runs after the new state is set, calling the callbacks in the order they were
                // added.
                foreach (var callback in UpdateCallbacks)
                {
                    callback();
                }
            }
        }
    }
}
