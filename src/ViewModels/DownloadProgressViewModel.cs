/*
 * Holds the download percentage for DownloadProgressDialog's binding; each set raises
 * PropertyChanged so the bound view updates.
 */
using System.ComponentModel;

namespace BelleLix.ViewModels
{
    /// <summary>
    /// What DownloadProgressDialog binds: the download's percentage, 0 to 100.
    /// </summary>
    public class DownloadProgressViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public int DownloadProgress
        {
            get;
            set
            {
                // The event is raised even when the value is unchanged.
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadProgress)));
            }
        }
    }
}
