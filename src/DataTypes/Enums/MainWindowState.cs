namespace BelleLix.DataTypes.Enums
{
    /// <summary>
    /// What the main window shows; MainWindow.xaml's triggers show one part for each value.
    /// </summary>
    public enum MainWindowState
    {
        Loading,
        MainView,
        AuthView,
        NoConnectionError,
        ServiceError,
    }
}
