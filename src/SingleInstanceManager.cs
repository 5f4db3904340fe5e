using System.Windows;
using BelleLix.Models;
using BelleLix.Views;
using Microsoft.VisualBasic.ApplicationServices;

namespace BelleLix
{
    /// <summary>
    /// Runs the WPF application once per user: a second start brings the running main window
    /// forward instead of opening another.
    /// </summary>
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        private MainWindow? _window;

        public SingleInstanceManager()
        {
            IsSingleInstance = true;
        }

        /// <summary>
        /// Runs the WPF application until it ends; returning false skips the Windows Forms message
        /// loop, so that Run returns then.
        /// </summary>
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            Application app = new();
            _window = new MainWindow();
            // The update check waits until the main window is shown, so the dialog has its owner.
            _window.ContentRendered += async (_, _) =>
            {
                if (await Updater.CheckForUpdateAsync())
                {
                    new DownloadProgressDialog { Owner = _window }.ShowDialog();
                }
            };
            app.Run(_window);
            return false;
        }

        /// <summary>
        /// Called on a background thread, so the window is restored on its dispatcher.
        /// </summary>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            _window?.Dispatcher.Invoke(_window.Restore);
        }
    }
}
