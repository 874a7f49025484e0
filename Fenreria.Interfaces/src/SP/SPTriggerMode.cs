using System;

using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;

using Fenreria.TreePattern;

namespace Fenreria.Interfaces.SP
{
    /// <summary>
    /// How capture is synchronised with an outside event; only one mode applies at a time.
    /// </summary>
    public enum SPTriggerMode
    {
        None = 0,              // No trigger
        TriggerIn = 1,         // Single trigger pulse in
        ExtPhotodiodeIn = 2,   // External photodiode
        IntPhotodiodeIn = 3,   // Internal Photodiode
        /// <summary>
        /// The only mode that drives a signal out instead of waiting for one coming in.
        /// </summary>
        StrobeOut = 4,         // Strobe Out

        // The names that the SP plug-in's trigger (114) uses: no trigger, input on, output on, and
        // the modes that have none above (input on, released by hand; the photo trigger that
        // subtracts the background).
        Off = None,
        SP_TRIGGERMODE_OFF = None,
        OnDirect = TriggerIn,
        OnContinuous = StrobeOut,
        OnManual = 5,
        OptimizedBackgroundSubtraction = 6,

        // The names that the SP user interface's trigger panel (116) gives them: free run, the
        // trigger input, an external photodiode, the on-board photodiode's photo trigger, the
        // strobe output.
        FREERUN = None,
        HARDWARE = TriggerIn,
        PHOTODIODE = ExtPhotodiodeIn,
        OBPT = OptimizedBackgroundSubtraction,
        STROBEOUT = StrobeOut,
    }

    /// <summary>
    /// The trigger modes that the SP camera takes (SPCaptureSetCameraTrigger): none, a trigger
    /// released by hand, and the photo trigger with background subtraction.
    /// </summary>
    public enum SPTriggerModes
    {
        OFF = 0,
        MANUAL = 1,
        OBPT = 2,
    }

} // namespace SP
