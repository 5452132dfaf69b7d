// Stand-in for MahApps.Metro, which the package registry does not serve: the window that
// MainWindow derives from, and the theme lookup that App.OnStartup makes. It brings no styles.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A plain WPF window.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro
{
    public static class ThemeManager
    {
        /// <summary>
        /// The stand-in has no theme dictionaries for an application to load, so there is no
        /// style to find and the answer is null.
        /// </summary>
        public static ResourceDictionary DetectAppStyle(Application application)
        {
            return null;
        }
    }
}
