namespace BelleLix.DataTypes.Enums
{
    /// <summary>
    /// How a download started by <see cref="Models.Updater.DownloadAsync"/> ended.
    /// </summary>
    public enum UpdaterState
    {
        Downloaded,
        DownloadError,
    }
}
