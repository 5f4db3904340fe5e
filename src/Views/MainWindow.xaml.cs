/*
 * Hosts the client in a window with two WebView2 controls, MainView for the service and AuthView
 * for sign-in pop-ups, both built on one browser environment. Closing the window only hides it
 * behind a tray icon, whose menu opens settings or about dialogs or quits after saving the window
 * bounds. A script injected into every page posts a message on each copy, and each message
 * restarts a timer that clears the clipboard once the configured timeout passes. Navigation events
 * move the view model's State between loading, main view, auth view and the two error values.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using BelleLix.DataTypes.Enums;
using BelleLix.Models;
using BelleLix.Resources;
using BelleLix.ViewModels;
using WFContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using WFIcon = System.Drawing.Icon;
using WFMouseButtons = System.Windows.Forms.MouseButtons;
using WFMouseEventArgs = System.Windows.Forms.MouseEventArgs;
using WFNotifyIcon = System.Windows.Forms.NotifyIcon;
using WFToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;

namespace BelleLix.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// This is the app
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in Window_Loaded, so it stays null until both views are ready; the context menu
        /// handler checks for that.
        /// </summary>
        private CoreWebView2ContextMenuItem? _backToMainViewMenuItem;

        private readonly MainViewModel _vm = new();
        /// <summary>
        /// One-shot countdown: every copy restarts it and its tick stops it before clearing, so
        /// with a 30 second timeout, copies at 0 s and 20 s clear the clipboard at 50 s.
        /// </summary>
        private readonly DispatcherTimer _clipboardTimer = new();

        public MainWindow()
        {
            InitializeComponent();
            InitializeTrayIcon();
            ConfigureClipboardTimer();
            ConfigureWindowGeometry();

            DataContext = _vm;
        }

        private void ConfigureWindowGeometry()
        {
            // Saved geometry is applied only when all four values exist; otherwise the startup
            // location from the XAML stands.
            if (Config.Geometry.Top != null && Config.Geometry.Left != null && Config.Geometry.Width != null &&
                Config.Geometry.Height != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;

                Top = (double)Config.Geometry.Top;
                Left = (double)Config.Geometry.Left;
                Width = (double)Config.Geometry.Width;
                Height = (double)Config.Geometry.Height;
            }
        }

        private void ConfigureClipboardTimer()
        {
            // The interval is read once here, and SettingsMenuItem_Click reads it again after
            // settings are accepted.
            _clipboardTimer.Interval = TimeSpan.FromSeconds(Config.ClipboardTimeout);
            _clipboardTimer.Tick += (_, _) =>
            {
                _clipboardTimer.Stop();
                Clipboard.Clear();
            };
        }

        private void InitializeTrayIcon()
        {
            var settingsItem = new WFToolStripMenuItem(Strings.Settings, null, SettingsMenuItem_Click);
            var aboutItem = new WFToolStripMenuItem(Strings.About, null, AboutMenuItem_Click);
            var quitItem = new WFToolStripMenuItem(Strings.Quit, null, QuitMenuItem_Click);
            var trayContextMenu = new WFContextMenuStrip();
            trayContextMenu.Items.AddRange([settingsItem, aboutItem, quitItem]);

            // The icon is taken from the entry assembly's file, so the tray shows the same icon as
            // the executable.
            var trayIcon = new WFNotifyIcon
            {
                Text = Strings.PSDClient,
                Icon = WFIcon.ExtractAssociatedIcon(Assembly.GetEntryAssembly()!.Location),
                Visible = true,
                ContextMenuStrip = trayContextMenu,
            };
            trayIcon.MouseClick += TrayIcon_MouseClick;
            // The tray icon and its menu are Windows Forms objects that WPF does not dispose, so
            // they are released when the application exits.
            Application.Current.Exit += (_, _) =>
            {
                trayIcon.Dispose();
                trayContextMenu.Dispose();
                quitItem.Dispose();
                aboutItem.Dispose();
                settingsItem.Dispose();
            };
        }

        private void TrayIcon_MouseClick(object? sender, WFMouseEventArgs e)
        {
            // Only a left click restores the window; a right click is left to the attached
            // ContextMenuStrip.
            if (e.Button == WFMouseButtons.Left)
            {
                Restore();
            }
        }

        /// <summary>
        /// Brings the window forward from the tray or the taskbar; also run when the client is
        /// started a second time.
        /// </summary>
        public void Restore()
        {
            // Window_Closing clears ShowInTaskbar when it hides the window, so it is set back
            // here.
            ShowInTaskbar = true;

            if (!IsVisible)
            {
                Show();
            }
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            Activate();
        }

        private void SettingsMenuItem_Click(object? sender, EventArgs e)
        {
            // An open settings dialog is activated instead of opening a second one.
            if (SettingsDialog.Current is null)
            {
                SettingsDialog w = new() { Owner = this };
                // Setting Url moves MainView to the configured server through the two-way Source
                // binding set in Window_Loaded.
                w.WizardFinished += (_, _) => { _vm.Url = Config.ServerUrl; };
                if (w.ShowDialog() == true)
                {
                    // The timer only picks up a changed timeout when the dialog returns true.
                    _clipboardTimer.Interval = TimeSpan.FromSeconds(Config.ClipboardTimeout);
                }
            }
            else
            {
                SettingsDialog.Current.Activate();
            }
        }

        private void AboutMenuItem_Click(object? sender, EventArgs e)
        {
            if (AboutDialog.Current is null)
            {
                AboutDialog w = new() { Owner = this };
                w.ShowDialog();
            }
            else
            {
                AboutDialog.Current.Activate();
            }
        }

        private void QuitMenuItem_Click(object? sender, EventArgs e)
        {
            // Geometry is saved only on Quit, since closing the window just hides it. A minimized or
            // maximized window saves the place and size it is restored to.
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            Config.SaveGeometry(bounds.Top, bounds.Left, bounds.Width, bounds.Height);
            Application.Current.Shutdown();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl plus the tilde key toggles the URL bar, and only while the view model enables
            // it.
            if (_vm.IsUrlBarEnabled && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.OemTilde)
            {
                _vm.IsUrlBarVisible = !_vm.IsUrlBarVisible;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled, so the app keeps running in the tray until Quit or the
            // service error button.
            e.Cancel = true;
            ShowInTaskbar = false;
            Hide();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Single sign-on lets sign-in pages use the Windows primary account, and Language
            // follows the UI culture.
            CoreWebView2EnvironmentOptions options = new()
            {
                AllowSingleSignOnUsingOSPrimaryAccount = true,
                Language = CultureInfo.CurrentUICulture.Name,
            };

            // Both controls are initialized with this one environment, so they share the user-data
            // folder and its stored sign-in state.
            var environment = await CoreWebView2Environment.CreateAsync(
                browserExecutableFolder: null,
                userDataFolder: Config.UserDataApplicationDirectory,
                options: options);

            // Handles the page's native copy event and a custom copyPerformed event dispatched on
            // window, posting the same message for both.
            const string script =
                """
                    window.addEventListener("copy", e => {
                        window.chrome.webview.postMessage("SecureCopyRequested");
                    });
                    window.addEventListener("copyPerformed", e => {
                        window.chrome.webview.postMessage("SecureCopyRequested");
                    });
                """;

            #region MainView

            // CoreWebView2 is null until EnsureCoreWebView2Async finishes, so every setup step
            // below must wait for it.
            await MainView.EnsureCoreWebView2Async(environment);
            // The script is registered before Source is bound below, so the first page already
            // carries it.
            await MainView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
            await MainView.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.DiskCache);

            MainView.NavigationStarting += WebView2_NavigationStarting;
            MainView.NavigationCompleted += WebView2_NavigationCompleted;
            MainView.WebMessageReceived += WebView2_WebMessageReceived;
            MainView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            MainView.CoreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;

            // With the built-in error page off, a failed navigation is reported only through the
            // State set in WebView2_NavigationCompleted.
            MainView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            MainView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
            MainView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
            MainView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            // Default script dialogs are turned off here only; AuthView keeps them.
            MainView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;

            // The binding is set last, so the first navigation starts with the script and handlers
            // in place; it is two-way, so navigation inside the view also writes back to Url.
            MainView.SetBinding(WebView2.SourceProperty, new Binding("Url") { Mode = BindingMode.TwoWay });
            #endregion

            #region AuthView

            await AuthView.EnsureCoreWebView2Async(environment);
            await AuthView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
            await AuthView.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.DiskCache);

            AuthView.NavigationStarting += WebView2_NavigationStarting;
            AuthView.NavigationCompleted += WebView2_NavigationCompleted;
            AuthView.WebMessageReceived += WebView2_WebMessageReceived;
            // Raised when the sign-in page calls window.close(), which returns the window to the
            // main view.
            AuthView.CoreWebView2.WindowCloseRequested += CoreWebView2_WindowCloseRequested;
            AuthView.CoreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;

            AuthView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            AuthView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
            AuthView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
            AuthView.CoreWebView2.Settings.IsStatusBarEnabled = false;

            _backToMainViewMenuItem =
                AuthView.CoreWebView2.Environment.CreateContextMenuItem(Strings.Back, null,
                    CoreWebView2ContextMenuItemKind.Command);
            // Choosing Back closes the sign-in page, which raises WindowCloseRequested and resets
            // State, then reloads the main view.
            _backToMainViewMenuItem.CustomItemSelected += async (_, _) =>
            {
                await AuthView.ExecuteScriptAsync("window.close();");
                MainView.Reload();
            };
            #endregion

            // Browser shortcut keys and developer tools are turned off on both views after setup.
            MainView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            MainView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            AuthView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            AuthView.CoreWebView2.Settings.AreDevToolsEnabled = false;
        }

        private void WebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (e.TryGetWebMessageAsString() == "SecureCopyRequested")
            {
                // Stop before Start restarts the countdown from the full interval instead of
                // keeping the old deadline.
                _clipboardTimer.Stop();
                _clipboardTimer.Start();
            }
        }

        private void WebView2_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Any navigation in either view switches to Loading until NavigationCompleted picks
            // the next state.
            _vm.State = MainWindowState.Loading;
        }

        /// <summary>
        /// Handels the result of a navigation
        /// </summary>
        private void WebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // This event is subscribed on the WPF controls, so sender is compared with
                // MainView itself; ContextMenuRequested instead compares against a CoreWebView2.
                _vm.State = sender!.Equals(MainView) ? MainWindowState.MainView : MainWindowState.AuthView;
                InvalidateVisual();
            }
            else
            {
                // Only disconnection and unresolved host names offer a retry; a cancelled navigation,
                // superseded by another, leaves the state to that one; every other failure leads to
                // the quit screen.
                _vm.State = e.WebErrorStatus switch
                {
                    CoreWebView2WebErrorStatus.OperationCanceled => _vm.State,
                    CoreWebView2WebErrorStatus.Disconnected or CoreWebView2WebErrorStatus.HostNameNotResolved =>
                        MainWindowState.NoConnectionError,
                    _ => MainWindowState.ServiceError,
                };
            }
        }

        private void CoreWebView2_ContextMenuRequested(
            object? sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            // The index only advances when an item is kept, because RemoveAt shifts the next item
            // into the same slot; in MainView, [back, copy, print] becomes [copy], while in
            // AuthView back is swapped for the custom Back item at the same index.
            for (int i = 0; i < e.MenuItems.Count;)
            {
                switch (e.MenuItems[i].Name)
                {
                    case "copy":
                    case "cut":
                    case "paste":
                        i++;
                        break;

                    case "back":
                        e.MenuItems.RemoveAt(i);
                        if (sender!.Equals(AuthView.CoreWebView2) && _backToMainViewMenuItem != null)
                        {
                            e.MenuItems.Insert(i, _backToMainViewMenuItem);
                            i++;
                        }
                        break;

                    default:
                        e.MenuItems.RemoveAt(i);
                        break;
                }
            }
        }


        /// <summary>
        /// Handels new Window-Asks: sign-in popups go to the auth view, web links to the default browser
        /// </summary>
        private void CoreWebView2_NewWindowRequested(
            object? sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Marking the request handled suppresses the default pop-up window, so a request that
            // matches neither branch below opens nothing.
            e.Handled = true;

            // Window names starting with msal are loaded into AuthView by handing over its
            // CoreWebView2 as the new window.
            if (e.Name.StartsWith("msal"))
            {
                e.NewWindow = AuthView.CoreWebView2;
            }
            else if (Uri.IsWellFormedUriString(e.Uri, UriKind.Absolute))
            {
                Uri uri = new(e.Uri, UriKind.Absolute);
                // Absolute URIs with a scheme other than http or https are dropped.
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    // UseShellExecute is needed for Process.Start to open a URL in the default
                    // browser on .NET Core and later.
                    Process.Start(new ProcessStartInfo(e.Uri) { UseShellExecute = true });
                }
            }
        }

        private void CoreWebView2_WindowCloseRequested(object? sender, object e)
        {
            _vm.State = MainWindowState.MainView;
        }

        /// <summary>
        /// Check enter in url bar
        /// </summary>
        private void UrlBar_KeyDown(object sender, KeyEventArgs e)
        {
            var elem = (TextBox)sender;
            // Enter pushes the typed text into its binding source; blank or whitespace-only text
            // is ignored.
            if (e.Key == Key.Enter && !string.IsNullOrWhiteSpace(elem.Text))
            {
                elem.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        private void TryAgainButton_Click(object sender, RoutedEventArgs e)
        {
            // State is reset before the reload, and NavigationStarting then moves it to Loading.
            _vm.State = MainWindowState.MainView;
            MainView.Reload();
        }

        private void ServiceErrorButton_Click(object sender, RoutedEventArgs e)
        {
            // Quits directly, without saving the window geometry as the tray's Quit item does.
            Application.Current.Shutdown();
        }
    }
}
