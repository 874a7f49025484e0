namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// What the status bar shows of the last calibration.
    /// </summary>
    public enum UltracalStatusBarStatus
    {
        None,
        Done,
        Error
    }
}
