using System;

namespace EvsaLix.UI.Docking
{
    /// <summary>
    /// A display that is shown or hidden (by its toggle, its workspace).
    /// </summary>
    public interface IVisibleAware
    {
        bool IsVisible { get; set; }

        IObservable<bool> VisibleChange { get; }
    }

    /// <summary>
    /// A display that is told whether its workspace is docked in the shell's window or floats beside it.
    /// </summary>
    public interface IWorkspaceAware
    {
        bool IsDocked { get; set; }

        IObservable<bool> DockedChange { get; }

        bool IsFloating { get; set; }

        IObservable<bool> FloatingChange { get; }
    }
}
