using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelleLix.DataTypes.Enums;
using BelleLix.Models;

namespace BelleLix.ViewModels
{
    /// <summary>
    /// What MainWindow binds: the address shown, the URL bar and what the window shows.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Read once: a change in the settings counts from the next start.
        /// </summary>
        public bool IsUrlBarEnabled { get; } = Config.IsUrlBarEnabled;

        public string Url
        {
            get;
            set { field = value; OnPropertyChanged(); }
        } = Config.ServerUrl;

        public bool IsUrlBarVisible
        {
            get;
            set { field = value; OnPropertyChanged(); }
        }

        public MainWindowState State
        {
            get;
            set { field = value; OnPropertyChanged(); }
        } = MainWindowState.Loading;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
