namespace Fenreria.Interfaces.Swir
{
    /// <summary>
    /// Trigger sources for SWIR cameras.
    /// </summary>
    public enum SwirTriggerMode
    {
        Internal,  // Internal only
        External,  // External pulse
        ExternalPWM,    // External pulse with pulse width modulation
        Freerun,   // Freerun of the camera
    }
}
