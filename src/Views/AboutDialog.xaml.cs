using System;
using System.Windows;
using BelleLix.Resources;

namespace BelleLix.Views
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml: the product's name and version.
    /// </summary>
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// The open dialog, or null; MainWindow activates it instead of opening a second one.
        /// </summary>
        public static AboutDialog? Current { get; private set; }

        public AboutDialog()
        {
            InitializeComponent();
            Current = this;
            VersionText.Text = string.Format(Strings.Version, typeof(AboutDialog).Assembly.GetName().Version);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Current = null;
        }
    }
}
