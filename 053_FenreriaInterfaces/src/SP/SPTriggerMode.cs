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
        StrobeOut = 4          // Strobe Out
    }

} // namespace SP
