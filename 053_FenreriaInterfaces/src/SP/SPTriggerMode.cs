using System;

using Fenreria.Interfaces.Analysis.Processing;
using Fenreria.Interfaces.Analysis.Results;
using Fenreria.Interfaces.Calibration;
using Fenreria.Interfaces.Calibration.Filter;
using Fenreria.Interfaces.Capture;
using Fenreria.Interfaces.Display;
using Fenreria.Interfaces.OperationMode;
using Fenreria.Interfaces.RemoteServer;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.ResultEngine.Translators;
using Fenreria.Interfaces.Setup;
using Fenreria.Interfaces.UI;
using Fenreria.Interfaces.UI.Analysis;
using Fenreria.Interfaces.UI.Graphing;
using Fenreria.Interfaces.UI.Windows;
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
