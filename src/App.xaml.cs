/*
 * Static construction initializes the MVVM Light dispatcher helper before any App instance exists;
 * startup reads the current MahApps theme style, then runs normal application startup.
 */
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using MahApps.Metro;

namespace CoCheckApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static App()
        {
            DispatcherHelper.Initialize();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            var oAccent = ThemeManager.DetectAppStyle(Application.Current);

            base.OnStartup(e);
        }
    }
}
