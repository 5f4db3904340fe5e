/*
 * Shows a window that drives an update download through the static Updater. On load it subscribes
 * to the updater's progress and state events, starts the download, and copies each percentage into
 * a view model the XAML binds to. The state handler ends the dialog once the download finishes or
 * fails, and closing the window cancels the download.
 */
using System.Windows;
using BelleLix.DataTypes.Enums;
using BelleLix.Models;
using BelleLix.Resources;
using BelleLix.ViewModels;

namespace BelleLix.Views
{
    /// <summary>
    /// Interaction logic for DownloadProgressDialog.xaml
    /// </summary>
    public partial class DownloadProgressDialog : Window
    {
        private readonly DownloadProgressViewModel _vm = new();

        public DownloadProgressDialog()
        {
            InitializeComponent();
            DataContext = _vm;
        }

        /// <summary>
        /// Handlers are attached before DownloadAsync is awaited so that no early progress or state
        /// change is missed.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Updater.PercentageProgress.ProgressChanged += Updater_ProgressChanged;
            Updater.StateChanged += Updater_StateChanged;
            await Updater.DownloadAsync();
        }

        /// <summary>
        /// States other than Downloaded and DownloadError are ignored, leaving the dialog open.
        /// </summary>
        private void Updater_StateChanged(object sender, UpdaterState e)
        {
            switch (e)
            {
                case UpdaterState.Downloaded:
                    {
                        var choice = MessageBox.Show(
                            string.Format(Strings.UpdateDownloaded, Updater.UpdateInfo!.Version)
                            + "\n" + Strings.InstallPrompt,
                            Strings.Updater,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Information
                        );
                        if (choice == MessageBoxResult.Yes)
                        {
                            Updater.InstallUpdate();
                        }
                        // The ?? keeps a result that is already set and otherwise reports success;
                        // assigning DialogResult closes the dialog, which raises Window_Closing.
                        DialogResult = DialogResult ?? true;
                        break;
                    }
                case UpdaterState.DownloadError:
                    MessageBox.Show(
                        Strings.UpdateServerDownloadError,
                        Strings.UnexpectedError,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                    // A failed download closes the dialog with a false result.
                    DialogResult = false;
                    break;
            }
        }

        /// <summary>
        /// The handlers hang on static members, so leaving them attached would keep this closed
        /// dialog referenced and still receiving events.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Updater.StateChanged -= Updater_StateChanged;
            Updater.PercentageProgress.ProgressChanged -= Updater_ProgressChanged;
        }

        private void Updater_ProgressChanged(object? sender, int e)
        {
            _vm.DownloadProgress = e;
        }

        /// <summary>
        /// Runs on every close, including the one caused by setting DialogResult after a finished
        /// download.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Updater.CancelDownload();
        }
    }
}
