namespace EvsaLix.UI.Ribbon
{
    /// <summary>
    /// The side of the status bar that an item stands on.
    /// </summary>
    public enum RibbonStatusSide
    {
        Left,
        Right
    }
}
