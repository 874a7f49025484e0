/*
 * Declares a cross-section line placed by a tracking mode, a center and a rotation, and a change
 * listener whose callbacks report its position and tracking mode.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System.Windows;

namespace RingCoreProfiler.Interfaces.ResultEngine
{
    /// <summary>
    /// Members have the implicit values 0 to 4, so inserting or reordering members changes the
    /// number each one stands for.
    /// </summary>
    public enum CrossSectionTracking
    {
        DISABLED,
        MANUAL,
        CORE_CENTROID,
        RING_CENTROID,
        RING_FITTED_CENTER
    }

    public interface ICrossSectionChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// A position change carries the new center and rotation together in one call.
        /// </summary>
        void CrossSectionPositionChanged( Point location, double rotation );
        void CrossSectionTrackingChanged( object sender );
    }

    public interface ICrossSection : ICalculate, IServerChange, IUniqueKey, ISupportServerChange
    {
        CrossSectionTracking Tracking { get; set; }
        double Rotation { get; set; }
        Point Center { get; set; }
        Point PercentageCenter { get; set; }

        IScanLine CrossSectionLine();
    }
}
