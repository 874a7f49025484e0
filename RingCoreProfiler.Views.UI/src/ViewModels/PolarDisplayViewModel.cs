/*
 * Backs a polar plot of ring and core shape results: listeners on the result provider deliver
 * point arrays (X radial, Y an angle in radians), which are turned into degree/radius lists and
 * published through properties. The ring diameter and pixel pitch arrive as scalars and are kept
 * in fields that scale later arrays, and a new pitch also rescales the lists already held.
 * Standard-deviation data is paired index by index with the current mean points, so the band only
 * fills once mean data exists, and each deviation update auto-scales the radial axis. The mouse
 * wheel zooms the same axis limits.
 */
using EvsaLix.Configuration;
using EvsaLix.UI.Docking;
using EvsaLix.UI.Results;
using EvsaLix.UI.ValueDisplay;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using DevExpress.Mvvm;
using ReactiveUI;
using RingCoreProfiler.Interfaces.ResultEngine;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
namespace RingCoreProfiler.Views.UI.ViewModels;

public class PolarDisplayViewModel : EvsaLix.UI.ViewModels.ViewModelBase, IVisibleAware, IWorkspaceAware
{
    private readonly IResultDisplayProvider _resultsProvider;
    /// <summary>
    /// Half the last ring diameter received, 0 until one arrives; it scales only the Fourier power
    /// points.
    /// </summary>
    private double _radius;
    private bool _isDocked;
    private bool _isFloating;
    private bool _isVisible;
    /// <summary>
    /// Last pixel scale received, starting at 4; it multiplies raw radial values of mean, range and
    /// core points and serves as the old pitch when a new one triggers a rescale.
    /// </summary>
    private double _pixelPitch = 4.0;
    private List<Tuple<double, double>> _ringFourierPowerPoints = [];
    private List<Tuple<double, double>> _ringFourierMeanPoints = [];
    private List<RingRangePoint> _ringFourierRangeData = [];
    private List<RingRangePoint> _coreShapePoints = [];
    private bool _showRadialCentroid = true;
    private bool _showRingArea = true;
    private bool _showRingPeakLocation = true;
    private bool _showRingFourierPowerPoints = true;
    private bool _showRingFourierMeanPoints = true;
    private bool _showRingFourierArea = true;
    private bool _showCoreArea = true;
    private bool _useDarkTheme = true;
    /// <summary>
    /// Radial axis limits; wheel zoom and auto-scale both keep MinRad at a tenth of MaxRad, as
    /// these defaults do.
    /// </summary>
    private double _maxrad = 800;
    private double _minRad = 80;

    /// <summary>
    /// Creates the wheel command, then the result subscriptions and theme tracking; every
    /// subscription is disposed together with this view model.
    /// </summary>
    public PolarDisplayViewModel(IResultDisplayProvider resultsProvider, IAppSettings appSettings)
    {
        _resultsProvider = resultsProvider ?? throw new ArgumentNullException(nameof(resultsProvider));
        MouseWheelCommand = new DelegateCommand<MouseWheelEventArgs>(OnMouseWheel);
        SetupRingCoreSubscriptions();
        HookSettings(appSettings);
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => UpdateProperty(ref _isVisible, value);
    }
    /// <summary>
    /// WhenAnyValue emits the current IsVisible on subscription and then each change.
    /// </summary>
    public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);
    public ICommand MouseWheelCommand { get; }
   
    public bool IsDocked
    {
        get => _isDocked;
        set => UpdateProperty(ref _isDocked, value);
    }
    public IObservable<bool> DockedChange => this.WhenAnyValue(x => x.IsDocked);
    public bool IsFloating
    {
        get => _isFloating;
        set => UpdateProperty(ref _isFloating, value);
    }

    /// <summary>
    /// Zooms by an exponential factor so equal wheel steps give equal ratios: a Delta of 120
    /// multiplies MaxRad by e^-0.12 ≈ 0.887 (800 becomes about 710), -120 by about 1.127; the
    /// result is clamped to 0.1..100000 and MinRad follows at a tenth.
    /// </summary>
    private void OnMouseWheel(MouseWheelEventArgs e)
    {
        // Wheel events that start inside the legend leave the axis untouched.
        if (IsMouseOverLegend(e.OriginalSource as DependencyObject))
        {
            return;
        }

        MaxRad *= Math.Exp(e.Delta / (-1000d));
        if (MaxRad > 100000) MaxRad = 100000;
        if (MaxRad < 0.1) MaxRad = 0.1;
        MinRad = MaxRad / 10;
    }

    /// <summary>
    /// Fits the axis to the largest outer radius of range and core data plus 10%: a maximum of 500
    /// gives MaxRad 550 and MinRad 55. With both lists empty the limits stay as they are;
    /// DefaultIfEmpty lets a single empty list count as 0.
    /// </summary>
    private void AutoScale()
    {
        if (RingFourierRangeData.Count == 0 && CoreShapePoints.Count == 0)
            return;

        double maxOuterRadius = Math.Max(RingFourierRangeData.Select((RingRangePoint point) => point.OuterRadius).DefaultIfEmpty(0).Max(), CoreShapePoints.Select((RingRangePoint point) => point.OuterRadius).DefaultIfEmpty(0).Max());

        MaxRad = maxOuterRadius*1.1;
        MinRad = MaxRad / 10;
    }
        /// <summary>
        /// Walks up the visual tree from the event source and returns true when any ancestor's type
        /// name contains Legend; a ScrollViewer gets its own ancestor walk with the same test. A
        /// null source counts as not over the legend.
        /// </summary>
        private bool IsMouseOverLegend(DependencyObject? source)
        {
            if (source == null)
                return false;

            // walk up visual tree to find parent control
            var current = source;
            while (current != null)
            {
                // check class name or type of parent
                var typeName = current.GetType().Name;
                if (typeName.Contains("Legend") || typeName.Contains("LegendItem"))
                    return true;

                // also check if inside a ScrollViewer hosting the legend
                if (current is ScrollViewer)
                {
                    var parent = VisualTreeHelper.GetParent(current);
                    while (parent != null)
                    {
                        if (parent.GetType().Name.Contains("Legend"))
                            return true;
                        parent = VisualTreeHelper.GetParent(parent);
                    }
                }

                current = VisualTreeHelper.GetParent(current);
            }

            return false;
        }

    public IObservable<bool> FloatingChange => this.WhenAnyValue(x => x.IsFloating);
    /// <summary>
    /// Angle in degrees and radius in display units per point, with a closing point appended at the
    /// end.
    /// </summary>
    public List<Tuple<double, double>> RingFourierPowerPoints { get => _ringFourierPowerPoints; set => UpdateProperty(ref _ringFourierPowerPoints, value); }
    public List<Tuple<double, double>> RingFourierMeanPoints { get => _ringFourierMeanPoints; set => UpdateProperty(ref _ringFourierMeanPoints, value); }
    public List<RingRangePoint> RingFourierRangeData { get => _ringFourierRangeData; set => UpdateProperty(ref _ringFourierRangeData, value); }
    public List<RingRangePoint> CoreShapePoints { get => _coreShapePoints; set => UpdateProperty(ref _coreShapePoints, value); }
    public bool UseDarkTheme { get => _useDarkTheme; set => UpdateProperty(ref _useDarkTheme, value); }
    public bool ShowRadialCentroid { get => _showRadialCentroid; set => UpdateProperty(ref _showRadialCentroid, value); }
    public bool ShowRingArea { get => _showRingArea; set => UpdateProperty(ref _showRingArea, value); }

    public bool ShowRingPeakLocation { get => _showRingPeakLocation; set => UpdateProperty(ref _showRingPeakLocation, value); }
    public bool ShowRingFourierPowerPoints { get => _showRingFourierPowerPoints; set => UpdateProperty(ref _showRingFourierPowerPoints, value); }
    public bool ShowRingFourierMeanPoints { get => _showRingFourierMeanPoints; set => UpdateProperty(ref _showRingFourierMeanPoints, value); }

    public bool ShowRingFourierArea { get => _showRingFourierArea; set => UpdateProperty(ref _showRingFourierArea, value); }

    public bool ShowCoreArea { get => _showCoreArea; set => UpdateProperty(ref _showCoreArea, value); }
    public double MaxRad { get => _maxrad; set => UpdateProperty(ref _maxrad, value); }
    public double MinRad { get => _minRad; set => UpdateProperty(ref _minRad, value); }

    // Method to setup subscriptions in constructor
    private void SetupRingCoreSubscriptions()
    {
        // Ring diameter subscription with null check
        var ringDiameterListener = _resultsProvider.GetTranslatedListener(
            RingCoreResultNames.RingDiameter.ForAperture(),
            false);
        // The Where drops empty values, so the radius is half of each real diameter, e.g. 200
        // gives 100.
        ringDiameterListener
            .ValueChange
            .Where(value => value.HasValue)
            .Subscribe(value => _radius = (value / 2) ?? 50)
            .DisposeWith(this);
        ringDiameterListener.Enable();

        var pixelPitchListener = _resultsProvider.GetTranslatedListener(
            EvsaLix.Results.ResultIdentifiers.PixelScale.ForAperture(),
            false);
        // OpticalRescale must run before the field update because it divides the new pitch by the
        // stored old one.
        pixelPitchListener.ValueChange
            .Where(value => value.HasValue)
            .Subscribe(value =>
            {
                OpticalRescale(_pixelPitch, value ?? 4);
                
                _pixelPitch = value ?? 4;
            })
            .DisposeWith(this);
        pixelPitchListener.Enable();

        var powerPointsListener = _resultsProvider.GetTranslatedListener(
            RingCoreResultNames.RingFourierPowerPoints.ForAperture(),
            false);
        // OValueChange carries untyped values; a payload that is not a Point[] becomes null
        // through as, and the update methods handle null like an empty array by clearing their
        // list.
        powerPointsListener
             .OValueChange
            .Where(value => value != null)
             .Subscribe(value =>
            { UpdateFourierPowerPointsData(value as Point[]); })
            .DisposeWith(this);
        powerPointsListener.Enable();

        var meanPointsListener = _resultsProvider.GetTranslatedListener(
            RingCoreResultNames.RingFourierMeanPoints.ForAperture(), false);
        meanPointsListener.OValueChange
            .Where(value => value != null)
             .Subscribe(value =>
            { UpdateFourierMeanPointsData(value as Point[]); })
            .DisposeWith(this);
        meanPointsListener.Enable();

        var stdDevPointsListener = _resultsProvider.GetTranslatedListener(
            RingCoreResultNames.RingFourierStdDevPoints.ForAperture(), false);
        stdDevPointsListener.OValueChange
            .Where(value => value != null)
             .Subscribe(value =>
            {

                UpdateFourierRangePointsData(value as Point[]);
            })
            .DisposeWith(this);
        stdDevPointsListener.Enable();

        var coreShapeListener = _resultsProvider.GetTranslatedListener(
            RingCoreResultNames.CoreShape.ForAperture(), false);
        coreShapeListener.OValueChange
             .Where(value => value != null)
             .Subscribe(value => 
               { UpdateCoreShape(value as Point[]); })
            .DisposeWith(this);

        coreShapeListener.Enable();
    }

    /// <summary>
    /// Converts power points to degrees and scales them by 90% of the ring radius, e.g. X 0.5 with
    /// radius 100 gives 45. When ShowRingFourierPowerPoints is false an empty list is published;
    /// the flag is read only when data arrives.
    /// </summary>
    private void UpdateFourierPowerPointsData(Point[] fourierPowerPoints)
    {
        if (fourierPowerPoints == null || fourierPowerPoints.Length == 0)
        {
            RingFourierPowerPoints = [];
            return;
        }
        List<Tuple<double, double>> retVal = new(fourierPowerPoints.Length);
        if (ShowRingFourierPowerPoints)
        {
            foreach (Point fp in fourierPowerPoints)
            {
                double retAngle = fp.Y * 180 / Math.PI;
                double retRadius = fp.X * _radius * .9;
                retVal.Add(Tuple.Create(retAngle, retRadius));
            }
            retVal.Add(Tuple.Create(0.0, retVal[0].Item2)); // Close the loop
        }
        RingFourierPowerPoints = retVal;
    }

    /// <summary>
    /// Same conversion as the power points, but the radius is X times the pixel pitch, e.g. X 25 at
    /// pitch 4 gives 100; the closing point makes this list one entry longer than the raw array.
    /// </summary>
    private void UpdateFourierMeanPointsData(Point[] fourierMeanPoints)
    {
        if (fourierMeanPoints == null || fourierMeanPoints.Length == 0)
        {
            RingFourierMeanPoints = [];
            return;
        }
        List<Tuple<double, double>> retVal = new(fourierMeanPoints.Length);
        if (ShowRingFourierMeanPoints)
        {
            foreach (Point fp in fourierMeanPoints)
            {
                double retAngle = fp.Y * 180 / Math.PI;
                double retRadius = fp.X * _pixelPitch;
                retVal.Add(Tuple.Create(retAngle, retRadius));
            }
            retVal.Add(Tuple.Create(0.0, retVal[0].Item2)); // Close the loop
        }
        RingFourierMeanPoints = retVal;
    }

    /// <summary>
    /// Builds a band of two standard deviations either side of the mean radius at each index: mean
    /// 100, deviation 5 and pitch 4 give 60 to 140, with the inner edge clamped at 0. Only indices
    /// present in both the deviation array and RingFourierMeanPoints are used, so with no mean
    /// points yet the band is empty. When ShowRingFourierArea is false the previous band is kept.
    /// </summary>
    private void UpdateFourierRangePointsData(Point[] fourierDevPoints)
    {
        if (fourierDevPoints == null || fourierDevPoints.Length == 0)
        {
            RingFourierRangeData = [];
            return;
        }
        if (ShowRingFourierArea)
        {
            var retVal = new List<RingRangePoint>();
            for (int i = 0; i < fourierDevPoints.Length && i < RingFourierMeanPoints.Count; i++)
            {
                retVal.Add(new RingRangePoint
                {
                    Angle = fourierDevPoints[i].Y * 180 / Math.PI,
                    InnerRadius = Math.Max(0, RingFourierMeanPoints[i].Item2 - 2 * _pixelPitch *
                        fourierDevPoints[i].X),
                    OuterRadius = RingFourierMeanPoints[i].Item2 + 2 * _pixelPitch * fourierDevPoints[i].X
                });
            }
            RingFourierRangeData = retVal;
        }
        // Runs on every non-empty deviation update, even when the band was not rebuilt, and
        // replaces any wheel zoom.
        AutoScale();
    }

    /// <summary>
    /// Turns each core point into a wedge from the centre (inner radius 0) out to X times the pixel
    /// pitch, at Y converted to degrees.
    /// </summary>
    private void UpdateCoreShape(Point[] coreShapePoints)
    {
        if (coreShapePoints == null || coreShapePoints.Length == 0)
        {
            CoreShapePoints = [];
            return;
        }
        var coreShapeData = new List<RingRangePoint>(coreShapePoints.Length);
        if (ShowCoreArea)
        {
            foreach (var coreShapePoint in coreShapePoints)
            {
                double angle = coreShapePoint.Y * 180 / Math.PI;
                double outerRadius = coreShapePoint.X * _pixelPitch;
                coreShapeData.Add(new RingRangePoint
                {
                    Angle = angle,
                    InnerRadius = 0,
                    OuterRadius = outerRadius
                });
            }
            // Appends the first entry again to close the outline; it is the same object, not a
            // copy.
            coreShapeData.Add(coreShapeData[0]);
    }
        CoreShapePoints = coreShapeData;
    }
    // Helper class for range plotting
    public class RingRangePoint
    {
        /// <summary>
        /// Angle in degrees; radii in the same display units as the mean curve.
        /// </summary>
        public double Angle { get; set; }
        public double InnerRadius { get; set; }
        public double OuterRadius { get; set; }
    }
    /// <summary>
    /// Seeds the dark-theme flag from the current theme identifier, then updates it on each theme
    /// change; dark means the theme's paper style is Dark.
    /// </summary>
    private void HookSettings(IAppSettings appSettings)
    {
        // This will track theme changes
        appSettings.ObserveThemeIdentifier(EvsaLix.UI.Themes.ThemeLoader.ActiveTheme?.Identifier)
            .StartWith(appSettings.GetThemeIdentifier())
            .Subscribe(x => _useDarkTheme = x.PaperStyle == EvsaLix.UI.Themes.PaperStyle.Dark)
            .DisposeWith(this);
    }

    /// <summary>
    /// Multiplies every radius in the mean, range and core lists by new over old pitch while
    /// keeping angles, e.g. 4 to 5 scales by 1.25; power points are left alone since they depend on
    /// the ring radius. Equal pitches return early.
    /// </summary>
    private void OpticalRescale(double oldPixelPitch, double newPixelPitch)
    {
        if(oldPixelPitch == newPixelPitch)
            return;
        
        double scale = newPixelPitch / oldPixelPitch;
        
        var newMeanPoints = new List<Tuple<double, double>>();
        var newRangePoints = new List<RingRangePoint>();
        var newCoreShapePoints = new List<RingRangePoint>();

        foreach (var meanPoint in _ringFourierMeanPoints)
        {
            newMeanPoints.Add(Tuple.Create(meanPoint.Item1, meanPoint.Item2 * scale));
        }

        foreach (var rangePoint in _ringFourierRangeData)
        {
            newRangePoints.Add(new RingRangePoint
            {
                Angle = rangePoint.Angle,
                InnerRadius = rangePoint.InnerRadius * scale,
                OuterRadius = rangePoint.OuterRadius * scale
            });
        }

        foreach (var corePoint in _coreShapePoints)
        {
            newCoreShapePoints.Add(new RingRangePoint
            {
                Angle = corePoint.Angle,
                InnerRadius = corePoint.InnerRadius * scale,
                OuterRadius = corePoint.OuterRadius * scale
            });
        }

        RingFourierMeanPoints = newMeanPoints;
        RingFourierRangeData = newRangePoints;
        CoreShapePoints = newCoreShapePoints;
    }
}
