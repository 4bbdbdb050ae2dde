using System.Windows.Documents;
using System.Windows.Media;

namespace UIApplication.Windows
{
    /// <summary>
    /// Text helpers for the checkbox labels.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// A Run with the given text; a colour string such as "#FFB14C" sets its Foreground.
        /// </summary>
        public static Run CreateRun(string text, string? color = null)
        {
            Run run = new Run(text);
            if (color != null)
            {
                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            }
            return run;
        }

        /// <summary>
        /// Drops the fourth, build part: "2.4.4.2020" gives "2.4.4". Three parts or fewer come back
        /// as they are.
        /// </summary>
        public static string RemoveVersionBuild(string version)
        {
            string[] parts = version.Split('.');
            return parts.Length > 3 ? string.Join(".", parts.Take(3)) : version;
        }
    }
}
