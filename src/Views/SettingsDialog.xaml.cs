using System;
using System.Globalization;
using System.Windows;
using BelleLix.Models;

namespace BelleLix.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml: the clipboard timeout, applied with OK, and the
    /// server set-up (the wizard), applied with Connect.
    /// </summary>
    public partial class SettingsDialog : Window
    {
        /// <summary>
        /// The open dialog, or null; MainWindow activates it instead of opening a second one.
        /// </summary>
        public static SettingsDialog? Current { get; private set; }

        /// <summary>
        /// Raised once a new server address is saved to Config.ServerUrl.
        /// </summary>
        public event EventHandler? WizardFinished;

        public SettingsDialog()
        {
            InitializeComponent();
            Current = this;
            ClipboardTimeoutBox.Text = Config.ClipboardTimeout.ToString(CultureInfo.CurrentCulture);
            ServerUrlBox.Text = Config.ServerUrl;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a whole number of seconds is saved; anything else keeps the dialog open.
            if (int.TryParse(ClipboardTimeoutBox.Text, NumberStyles.None, CultureInfo.CurrentCulture, out var seconds))
            {
                Config.ClipboardTimeout = seconds;
                DialogResult = true;
            }
        }

        private void WizardButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ServerUrlBox.Text))
            {
                Config.ServerUrl = ServerUrlBox.Text.Trim();
                WizardFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Current = null;
        }
    }
}
