/*
 * Declares the contract for a positional-stability service and the callbacks that report its
 * changes: one side offers enable and auto pan-zoom switches, map loading and saving, results and
 * a reset, and listeners hear each of these through IPositionalStabilityChange.
 */
using System.Collections.Generic;
using EvsaLix.Configuration;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PositionalStability
{
    public enum PositionalStabilityStateNames
    {
        AUTO_PAN_ZOOM,
        ENABLED
    }

    public interface IPositionalStability : ISupportServerChange, IPersistent
    {
        bool Enabled { get; set; }
        bool AutoPanZoom { get; set; }

        void LoadMap(string fileName);
        void SaveMap(string fileName);

        /// <summary>
        /// Results are keyed by name with untyped values, so readers must cast each entry.
        /// </summary>
        Dictionary<string, object> Results { get; }

        void Reset();
    }

    public interface IPositionalStabilityChange : IServerChange, IUniqueKey
    {
        void AutoPanZoomChanged(bool autoPanZoom);
        void EnableChanged(bool enabled);
        void ISOChanged(bool isISO);
        void ResultsChanged(object positionalStability);
        void Reset();
        void LoadingMapChanged(bool loading);
    }
}
