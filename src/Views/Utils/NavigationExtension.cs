/*
 * Navigates a Page's nearest ancestor Frame. It also keeps the last path other than CancelPage in
 * one static field shared by all pages, and ReturnBeforeCancel navigates back to that path.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIApplication.Views.Utils
{
    public static class NavigationExtension
    {
        private const string CancelPage = "CancelPage.xaml";
        private static string CurrentPage = "StartingPage.xaml";

        public static void NavigateTo(this Page page, string path)
        {
            // navigate in WPF
            Frame? frame = null;
            DependencyObject parent = VisualTreeHelper.GetParent(page);
            // Stops at the nearest Frame ancestor. If there is none, nothing navigates and
            // CurrentPage is left unchanged.
            while (parent != null && frame == null)
            {
                frame = parent as Frame;
                parent = VisualTreeHelper.GetParent(parent);
            }
            if (frame != null)
            {
                frame.Source = new System.Uri(path, System.UriKind.Relative);
                if (path != CancelPage)
                    CurrentPage = path;
            }
        }

        public static void ReturnBeforeCancel(this Page page)
        {
            NavigateTo(page, CurrentPage);
        }
    }
}
