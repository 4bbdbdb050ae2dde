/*
 * Rich text box that joins the Tabbable focus cycle; only FocusObject does anything, since
 * UnfocusObject and PerformAction are empty.
 */
using System.Windows;
using System.Windows.Controls;
using UIApplication.Views.Utils;

namespace UIApplication.Views.Utils
{
    public partial class CustomRichTextBox : RichTextBox, Tabbable
    {
        public CustomRichTextBox()
        {
            // Loads the control's XAML markup.
            InitializeComponent();
        }
        public void FocusObject()
        {
            this.Focus();
        }
        public void UnfocusObject()
        {
        }
        public void PerformAction()
        {
        }
    }
}
