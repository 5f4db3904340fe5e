namespace BelleLix.DataTypes
{
    /// <summary>
    /// The main window's place and size as saved on Quit; all null until the first Quit.
    /// </summary>
    public record WindowGeometry(double? Top = null, double? Left = null, double? Width = null, double? Height = null);
}
