/*
 * Describes a beam profile plot: profile and Gaussian curves as WPF point arrays, display toggles,
 * full and visible axis bounds, width, centroid and tophat clip, unit names and format strings,
 * zoom, pan, and enable, disable and reset controls, with change support and persistence
 * inherited.
 */
namespace Fenreria.Interfaces.BeamProfile
{
    using EvsaLix.Configuration;
    using Fenreria.TreePattern.Interfaces;
    using System.Windows;

    public interface IBeamProfile : ISupportServerChange, IPersistent
    {
        Point[] ProfileData { get; }
        Point[] GaussData { get; }
        bool ShowBeamWidth { get; set; }
        bool ShowGaussFit { get; set; }
        bool ShowTophat { get; set; }
        bool ShowCaliper { get; set; }
        double MinX { get; }
        double MaxX { get; }
        double MinY { get; }
        double MaxY { get; }
        double BeamWidth { get; }
        double BeamCentroid { get; }
        double TophatClip { get; }
        double Zoom { get; set; }
        string LengthUnits { get; }
        string PowerUnits { get; }
        string PowerDataFormat { get; }
        string LengthDataFormat { get; }
        double VisibleRange { get; }
        /// <summary>
        /// Sets both visible bounds in one call, while VisibleMinX and VisibleMaxX only read them
        /// back, so the visible window cannot be changed one edge at a time through this interface.
        /// </summary>
        void SetVisibleMinMaxX(double min, double max);
        double VisibleMinX { get; }
        double VisibleMaxX { get; }
        void PanRight();
        void PanLeft();
        void Enable();
        void Disable();
        void Reset();
    }
}
