namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Indicates how Crosshair (CH) position is determined in
    /// the BeamGage engine.
    /// </summary>
    public enum CrosshairTracking
    {
        /// <summary>
        /// The explicit numbers keep stored values stable.
        /// </summary>
        DISABLED = 0,
        PEAK = 1,
        MANUAL = 2,
        CENTROID = 3,

        // The same modes under the names that the beam display and automation use.
        Disabled = DISABLED,
        Peak = PEAK,
        Manual = MANUAL,
        Centroid = CENTROID,

        // The second program's client (018): no tracking, or following the beam on each frame.
        None = DISABLED,
        Auto = PEAK,

        // The result engine's further modes: a crosshair kept at the frame's centre; a cursor that
        // follows its crosshair (or does so while zoomed), or stays where it was locked.
        CenterStationary = 4,
        Track,
        TrackOnZooming,
        CrosshairLocked,

        // A crosshair that follows the frame's lowest point, which the gain correction dialog (095)
        // watches for.
        MinimumPoint
    }
}
