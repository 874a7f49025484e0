/*
 * Drives a 2D beam display that shows two editable elliptical aperture overlays (ring and core)
 * and three profile polylines sampled along the active cross-section line. Geometry flows both
 * ways: aperture dimension changes arrive through the aperture router and move the overlays, while
 * a finished drag or resize of an overlay is written back into its aperture unless auto mode is
 * on. Auto mode comes from the aperture settings; it locks the overlays and recolors them gold.
 * The tracking choice is kept in step between the option list, the cross-section object and the
 * cursor mode. Profiles are recomputed after frames, viewport, aperture, tracking and
 * cross-section position changes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using EvsaLix.Composition;
using EvsaLix.Extensions;
using EvsaLix.UI;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.BeamDisplay;
using DynamicData.Binding;
using ReactiveUI;
using RingCoreProfiler.Aperture.UI.ViewModels;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.ResultEngine;
using RingCoreProfiler.Shared;
using RingCoreProfiler.Shared.Routers;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using System.Threading.Tasks;

namespace RingCoreProfiler.Views.UI.ViewModels;

public class BeamDisplay2DViewModel : TwoDimensionalBeamDisplayViewModel<IBeamDisplayAdapter>
{
    #region Constants
    
    /// <summary>
    /// Overlays are looked up by these identifiers in the base class Overlays collection, so each
    /// overlay created in InitializeOverlays must use one of them.
    /// </summary>
    private static readonly BeamDisplayOverlayIdentifier CoreApertureOverlayIdentifier =  new BeamDisplayOverlayIdentifier("CoreApertureOverlay");
    private static readonly BeamDisplayOverlayIdentifier RingApertureOverlayIdentifier = new BeamDisplayOverlayIdentifier("RingApertureOverlay");
    private static readonly BeamDisplayOverlayIdentifier RingProfileLeftID = new BeamDisplayOverlayIdentifier("RingLeftCrossSectionOverlay");
    private static readonly BeamDisplayOverlayIdentifier RingProfileRightID = new BeamDisplayOverlayIdentifier("RingRightCrossSectionOverlay");
    private static readonly BeamDisplayOverlayIdentifier CoreProfileID = new BeamDisplayOverlayIdentifier("CoreCrossSectionOverlay");
    
    /// <summary>
    /// Manual-mode stroke colors for the aperture overlays; in auto mode both apertures are drawn
    /// in gold instead.
    /// </summary>
    private readonly Color RING_STROKE_COLOR = (Color)ColorConverter.ConvertFromString("#058dfa");
    private readonly Color CORE_STROKE_COLOR =  (Color)ColorConverter.ConvertFromString("#fa7205");
    
    #endregion
    
    private readonly ICoreAperture _coreAperture;
    private readonly IRingAperture _ringAperture;
    private readonly IRingCoreApertureSettings _apertureSettings;
    private readonly ICrossSection _crossSection;
    private readonly RingCoreApertureSettingChangeRouter _router;
    private readonly ApertureChangeRouter _apertureRouter;

    /// <summary>
    /// Passed to the polyline overlays when their points change; it stays null until the view sets
    /// it.
    /// </summary>
    private Rect? _viewport;
    
    /// <summary>
    /// Mirrors the settings auto flag; while true, overlay edits are ignored and the aperture
    /// overlays are not editable.
    /// </summary>
    private bool _autoModeEnabled;
    /// <summary>
    /// Set while overlay geometry is being written into an aperture, so the dimension change events
    /// this raises do not push the old geometry back onto the overlay.
    /// </summary>
    private bool _suppressUpdates;
    
    /// <summary>
    /// Holds the PropertyChanged subscriptions made on the editable aperture overlays.
    /// </summary>
    private readonly CompositeDisposable _apertureSubscriptions = new();

    #region Ctor
    public BeamDisplay2DViewModel(IBeamDisplayAdapter beamDisplay2DAdapter, IBeamDisplaySettings beamDisplaySettings, ICoreAperture coreAperture, IRingAperture ringAperture, IRingCoreApertureSettings apertureSettings, ICrossSection crossSection)
        : base(beamDisplay2DAdapter, beamDisplaySettings)
    {
        _coreAperture = coreAperture ?? throw new ArgumentNullException(nameof(coreAperture));
        _ringAperture = ringAperture ?? throw new ArgumentNullException(nameof(ringAperture));
        _apertureSettings = apertureSettings ?? throw new ArgumentNullException(nameof(apertureSettings));
        _crossSection = crossSection ?? throw new ArgumentNullException(nameof(crossSection));
        
        _router = new RingCoreApertureSettingChangeRouter();

        _apertureRouter = new ApertureChangeRouter();
        
        // Registration with the settings must succeed, otherwise construction fails and no
        // auto-mode changes would ever reach this view model.
        if (!_apertureSettings.AddCallback(_router))
        {
            throw new InvalidOperationException("Failed to register callback with aperture settings");
        }
        
        //add two apertures to look out for
        _coreAperture.AddCallback(_apertureRouter);
        // Both apertures share one router; OnApertureDimensionChange tells them apart by the
        // sender's type.
        _ringAperture.AddCallback(_apertureRouter);
        _apertureRouter.DimensionsChange += OnApertureDimensionChange;
        
        _apertureSettings.EventRefresh(_router);
        
        // Overlays must exist before SubscribeToSettingsChanges runs, because its initial
        // auto-mode value recolors and locks overlays by identifier.
        InitializeOverlays();
        SubscribeToSettingsChanges();
        
        TrackingOptions = new ObservableCollectionExtended<OptionDescriptor<CrossSectionTracking>>
        {
            new(CrossSectionTracking.DISABLED, "Disabled"),
            new(CrossSectionTracking.MANUAL, "Manual"),
            new(CrossSectionTracking.CORE_CENTROID, "Core Centroid"),
            new(CrossSectionTracking.RING_CENTROID, "Ring Centroid"),
            new(CrossSectionTracking.RING_FITTED_CENTER, "Ring Fitted Center")
        };
        // Pushes a newly chosen option to the cross-section and sets the cursor mode (None when
        // disabled, Click otherwise). The filter drops values the cross-section already holds, so
        // a change that came from OnTrackingChange is not echoed back.
        this.WhenAnyValue(x => x.Tracking)
            .Where(p => p != null && crossSection.Tracking != p.Option)
            .Select(p => p.Option)
            .ObserveOnTaskScheduler()
            .Subscribe(tracking =>
                {
                    crossSection.Tracking = tracking;
                    CursorMode = crossSection.Tracking == CrossSectionTracking.DISABLED ? CursorMode.None : CursorMode.Click;
                })
            .DisposeWith(this);
        
        // Selecting an option in the UI sets Tracking; the Tracking setter then rewrites
        // IsSelected on every option, and the equality check in the setter ends the loop.
        foreach(var option in TrackingOptions)
            option.WhenAnyValue(x => x.IsSelected)
                .Where(isSelected => isSelected)
                .Subscribe(b => Tracking = option)
                .DisposeWith(this);
        
        // The cross-section router feeds tracking changes into Tracking and position changes into
        // a profile recompute. EventRefresh runs with this router before AddCallback registers it.
        _crossSectionRouter = new CrossSectionChangeRouter();
        _crossSectionRouter.CrossSectionTrackingChange += OnTrackingChange;
        _crossSectionRouter.CrossSectionPositionChange += CrossSectionPositionChange;
        crossSection.EventRefresh(_crossSectionRouter);
        _crossSection.AddCallback(_crossSectionRouter);
        // Set directly here because the tracking subscription above ignores values equal to the
        // cross-section's current tracking.
        CursorMode = crossSection.Tracking == CrossSectionTracking.DISABLED ? CursorMode.None : CursorMode.Click;
        IsVisible = true;
        
        // Runs the cursor reset on a thread-pool task so it can back an async ReactiveCommand.
        async Task Reset()
        {
            await Task.Run(() => ResetCursorPositionAndAngle());
        }

        ResetCursorPositionAndAngleCommand = ReactiveCommand.CreateFromTask(Reset);
    }

    /// <summary>
    /// The point and angle arguments are not used; the recompute reads the line from _crossSection
    /// and the angle from CursorAngle.
    /// </summary>
    private void CrossSectionPositionChange(Point p, double angle)
    {
        UpdateCursorProfileOverlays();
    }

    public override string Name => "2DBeamDisplay";

    public IReadOnlyList<OptionDescriptor<CrossSectionTracking>> TrackingOptions { get; private set; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ResetCursorPositionAndAngleCommand { get; }

    #endregion

    public Rect? Viewport
    {
        get => _viewport;
        set
        {
            // Profiles are redrawn so the polylines pick up the new viewport.
            UpdateProperty(ref _viewport, value);
            UpdateCursorProfileOverlays();
        }
    }

    private OptionDescriptor<CrossSectionTracking> _crossSectionTracking;
    private CrossSectionChangeRouter _crossSectionRouter;

    public OptionDescriptor<CrossSectionTracking> Tracking
    {
        get => _crossSectionTracking;
        set
        {
            // Stops the round trip between this setter and the IsSelected subscriptions.
            if(value == _crossSectionTracking)
            {
                return;
            }
            UpdateProperty(ref _crossSectionTracking, value);
            foreach(var option in TrackingOptions)
            {
                option.IsSelected = option == value;
            }
            UpdateCursorProfileOverlays();
        }
    }
    private void OnTrackingChange(object sender)
    {
        // Tracking becomes the option that matches the cross-section, or null if none matches.
        if (sender is not ICrossSection s)
        {
            throw new InvalidOperationException("Expected ICrossSection to fire this event");
        }
        
        Tracking = TrackingOptions.FirstOrDefault(x => x.Option == s.Tracking);
    }

    protected override void FinishProcessing(bool hasFrame)
    {
        base.FinishProcessing(hasFrame);
        // Profiles need CurrentFrame's size, so they are only recomputed when a frame is present.
        if (hasFrame)
        {
            UpdateCursorProfileOverlays();
        }
    }
    
    private void OnApertureDimensionChange(object sender)
    {
        // Skipped while an overlay edit is being written into an aperture. The two type checks
        // below are independent, so a sender that is both kinds would update both overlays.
        if (_suppressUpdates)
        {
            return;
        }
        if (sender is IRingAperture ring)
        {
            UpdateAndShowOverlay(RingApertureOverlayIdentifier, ring);
        }

        if (sender is ICoreAperture core)
        {
            UpdateAndShowOverlay(CoreApertureOverlayIdentifier, core);
        }

        UpdateCursorProfileOverlays();
    }
    
    #region Private Methods
    
    private void InitializeOverlays()
    {
        // Overlays start at the origin with zero size; the real geometry is applied at the end
        // from the current apertures.
        var startingPosition = new Point(0, 0);
        AddOverlay(new BeamDisplayEditableApertureOverlay(RingApertureOverlayIdentifier, BeamDisplayApertureOverlayType.Ellipse,
            startingPosition, 0, 0));
        SubscribeToApertureChanges(RingApertureOverlayIdentifier, OnRingApertureOverlayChanged);

        AddOverlay(new BeamDisplayEditableApertureOverlay(CoreApertureOverlayIdentifier, BeamDisplayApertureOverlayType.Ellipse,
            startingPosition, 0, 0));
        SubscribeToApertureChanges(CoreApertureOverlayIdentifier, OnCoreApertureOverlayChanged);

        AddOverlay(new BeamDisplayProfileOverlay(RingProfileLeftID, ProfileSeriesOverlayOrientation.Vertical, Array.Empty<Point>()));
        AddOverlay(new BeamDisplayProfileOverlay(RingProfileRightID, ProfileSeriesOverlayOrientation.Vertical, Array.Empty<Point>()));
        AddOverlay(new BeamDisplayProfileOverlay(CoreProfileID, ProfileSeriesOverlayOrientation.Vertical, Array.Empty<Point>()));

        SetOverlayColor(RingProfileLeftID, Color.FromRgb(199, 217, 255));
        SetOverlayColor(RingProfileRightID, Color.FromRgb(199, 217, 255));
        SetOverlayColor(CoreProfileID, Color.FromRgb(255, 214, 180));
        
        // _autoModeEnabled is still false here, so overlays start editable with manual colors
        // until SubscribeToSettingsChanges delivers the real value.
        UpdateOverlayColorsForAutoMode(_autoModeEnabled);
        UpdateCursorProfileOverlays();
        UpdateAndShowOverlay(RingApertureOverlayIdentifier, _ringAperture);
        UpdateAndShowOverlay(CoreApertureOverlayIdentifier, _coreAperture);
    }
    
    //retrieve point data for the cursor across whichever cross section line is active
    //Break it up into 3 series: Ring Left, Core, and Ring Right
    private void UpdateCursorProfileOverlays()
    {
        // Samples are divided by int.MaxValue to give a height from 0 to 1; a sample of
        // int.MaxValue/2 maps to about 0.5.
        const int MAX_SAMPLE_VALUE = int.MaxValue;
        try
        {
            // A null Tracking does not count as disabled, so profiles are still computed.
            if (Tracking?.Option == CrossSectionTracking.DISABLED)
            {
                HideOverlay(RingProfileLeftID);
                HideOverlay(RingProfileRightID);
                HideOverlay(CoreProfileID);
                return;
            }
            
            var scanline = _crossSection.CrossSectionLine();
            
            // With no line or frame the method returns without hiding anything, so the previous
            // profiles stay on screen.
            if (scanline == null || scanline.Count == 0 || CurrentFrame == null)
            {
                return;
            }
                
            int height = CurrentFrame.Height;
            int width = CurrentFrame.Width;
                
            var rads = CursorAngle * Math.PI / 180.0;
                
            //compute transformation to convert x,y pixels -> cursor relative coordinates
            var multiplier = 1.0;
            double offset = 0;
            
            // Cursor X as a fraction of the frame width. A null CursorPosition throws here, and
            // the catch below swallows the exception.
            var cursorPointTransformedToNormalized = (CursorPosition!.Value.X /*pixels*/ / width /*pixels*/);
            //right triangle orientation
            if (Math.Abs(rads) > Math.PI/4)
            {
                multiplier = 1.0/Math.Abs(Math.Sin(rads))/width;
                if (rads < -Math.PI/4)
                {
                    multiplier = -multiplier;
                }
                
                offset = cursorPointTransformedToNormalized - (CursorPosition.Value.Y - scanline.Start.Y)*multiplier;
            }
            else
            {
                //upside down triangle orientation
                multiplier = 1.0/Math.Abs(Math.Cos(rads))/width;
                // width × normalized X is the cursor X again. Example: angle 0, width 1000, cursor
                // X 500, line start X 0: multiplier 0.001, offset 0.5 − 0.001×500 = 0, so the
                // offset tracks the normalized X along the line.
                offset = cursorPointTransformedToNormalized - multiplier*(width*cursorPointTransformedToNormalized - scanline.Start.X);
            }

            List<Point> ringLeft = new();
            List<Point> ringRight = new();
            List<Point> core = new();
            // Core is tested first, so the overlap of the two ellipses counts as core, and points
            // outside both are dropped. Ring points go to the left series until the first core
            // point is seen and to the right series after it, since inCore is never reset.
            var inCore = false;
            while (scanline.CurrentPoint != scanline.End)
            {
                var y = (double)scanline.GetValueAndAdvance() / MAX_SAMPLE_VALUE;
                offset += multiplier;
                    
                if (inEllipse(scanline.CurrentPoint, _coreAperture.LimitingFormat))
                {
                    inCore = true;
                    core.Add(new Point(offset, y));
                }
                else if (inEllipse(scanline.CurrentPoint, _ringAperture.LimitingFormat))
                {
                   if (!inCore)
                    {
                        ringLeft.Add(new Point(offset, y));
                    }
                    else
                    {
                        ringRight.Add(new Point(offset, y));
                    }
                }
            }

            if (ringLeft.Count == 0)
            {
                HideOverlay(RingProfileLeftID);
            }
            else
            {
                // Appending the first core point makes the left ring polyline end where the core
                // polyline begins, so no gap is drawn between them.
                if (core.Count != 0)
                {
                    ringLeft.Add(core[0]);
                }

                UpdatePolylineOverlay(RingProfileLeftID, ringLeft);
                ShowOverlay(RingProfileLeftID);
            }

            if (ringRight.Count == 0)
            {
                HideOverlay(RingProfileRightID);
            }
            else
            {
                if (core.Count != 0)
                {
                    // Likewise, the last core point is prepended to the right ring series so it
                    // starts where the core ends.
                    ringRight.Insert(0, core[core.Count - 1]);
                }
                UpdatePolylineOverlay(RingProfileRightID, ringRight);
                ShowOverlay(RingProfileRightID);
            }
                
            if (core.Count == 0)
            {
                HideOverlay(CoreProfileID);
            }
            else
            {
                UpdatePolylineOverlay(CoreProfileID, core);
                ShowOverlay(CoreProfileID);
            }
        }
        catch(Exception)
        {
            //computing can ocassionally fail right now
            //for whatever reason, do nothing, 
            //one or more 'wrong' overlay(s) might flash for a frame. 
        }
    }
    
    private bool inEllipse(Point p, ILimitingFormat ellipse)
    {
        // Axis-aligned test that treats Major and Minor as full diameters; the points on the
        // boundary are outside. Example: center (0,0), Major 4, Minor 2, point (1,0) gives X =
        // 0.5, Y = 0, so the point is inside.
        var X = 2.0 * (p.X - ellipse.Center.X)/ellipse.Major;
        var Y = 2.0 * (p.Y - ellipse.Center.Y)/ellipse.Minor;
        return 1 > Math.Sqrt(X * X + Y * Y);
    }
    
    private void UpdatePolylineOverlay(BeamDisplayOverlayIdentifier identifier, IEnumerable<Point> points)
    {
        // Only the first BeamDisplayPolylineOverlay with this identifier is updated. If there is
        // none, nothing happens.
        var overlay = Overlays.OfType<BeamDisplayPolylineOverlay>().FirstOrDefault(o => o.Identifier == identifier);
        overlay?.ChangeViewport(Viewport);  //can be uninitialized
        overlay?.ChangePoints(points);
    }

    private void SubscribeToSettingsChanges()
    {
        // StartWith applies the current AutoEnabled value at once, then every change reported by
        // the router.
        _router.ObserveAutoEnabledChange()
            .StartWith(_apertureSettings.AutoEnabled)
            .Subscribe(autoMode =>
            {
                _autoModeEnabled = autoMode;
                UpdateOverlayColorsForAutoMode(autoMode);
            });
    }

    private void SubscribeToApertureChanges(BeamDisplayOverlayIdentifier identifier, Action<object, PropertyChangedEventArgs> changeHandler)
    {
        // Each time Overlays is non-empty, the overlay with this identifier gets a PropertyChanged
        // subscription. It calls the handler only when IsDragging or IsResizing changes and both
        // are now false, so the aperture is written once, at the end of a gesture.
        this.WhenAnyValue(x => x.Overlays)
            .Where(overlays => overlays?.Any() == true)
            .Subscribe(_ => UpdateApertureOverlay(identifier, overlay =>
            {
                if (overlay is BeamDisplayEditableApertureOverlay editable)
                {
                    var subscription = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                            handler => editable.PropertyChanged += handler,
                            handler => editable.PropertyChanged -= handler)
                        .Where(ep => ep.EventArgs.PropertyName == nameof(BeamDisplayEditableApertureOverlay.IsDragging) ||
                                     ep.EventArgs.PropertyName == nameof(BeamDisplayEditableApertureOverlay.IsResizing))
                        .Where(_ => !editable.IsDragging && !editable.IsResizing)
                        .Subscribe(ep => changeHandler(ep.Sender, ep.EventArgs));

                    _apertureSubscriptions.Add(subscription);
                }
            }));
    }

    private void OnCoreApertureOverlayChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is BeamDisplayApertureOverlay overlay)
        {
            UpdateCoreApertureFromOverlay(overlay);
        }
    }

    private void OnRingApertureOverlayChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is BeamDisplayApertureOverlay overlay)
        {
            UpdateRingApertureFromOverlay(overlay);
        }
    }

    private void UpdateRingApertureFromOverlay(BeamDisplayApertureOverlay overlay)
    {
        // In auto mode the apertures are not written from the overlay.
        if (_autoModeEnabled)
        {
            return;
        }

        try
        {
            // The flag is cleared on both paths. If the write throws, profiles are not recomputed.
            _suppressUpdates = true;
            UpdateAperture(_ringAperture, overlay);
            _suppressUpdates = false;
            UpdateCursorProfileOverlays();
        }
        catch (Exception)
        {
            _suppressUpdates = false;
        }
    }

    private void UpdateCoreApertureFromOverlay(BeamDisplayApertureOverlay overlay)
    {
        if (_autoModeEnabled)
        {
            return;
        }

        try
        {
            _suppressUpdates = true;
            
            UpdateAperture(_coreAperture, overlay);
            _suppressUpdates = false;
            UpdateCursorProfileOverlays();
        }
        catch (Exception)
        {
            _suppressUpdates = false;
        }
        
        // Runs after _suppressUpdates is cleared, so any dimension change it routes reaches
        // OnApertureDimensionChange and resyncs the core overlay.
        _coreAperture.EventRefresh(_apertureRouter);
    }

    private static void UpdateAperture(IManualAperture aperture, BeamDisplayApertureOverlay overlay)
    {
        // Events are held back across the five property writes; a null overlay rotation is written
        // as 0.
        aperture.SupressEvents();
        aperture.CenterX = overlay.Center.X;
        aperture.CenterY = overlay.Center.Y;
        aperture.Width = overlay.Width;
        aperture.Height = overlay.Height;
        aperture.Rotation = overlay.Rotation ?? 0;
        aperture.UnsupressEvents(true);
    }

    private void UpdateAndShowOverlay(BeamDisplayOverlayIdentifier identifier, IManualAperture aperture)
    {
        var overlayTargets = Overlays
            .OfType<BeamDisplayApertureOverlay>()
            .Where(o => o.Identifier == identifier);

        foreach (var overlay in overlayTargets)
        {
            // Overlays being dragged or resized are skipped, so aperture updates do not fight the
            // user's gesture. ShowOverlay runs either way.
            if (overlay is BeamDisplayEditableApertureOverlay mutable
                && !mutable.IsDragging
                && !mutable.IsResizing)
            {
                UpdateApertureOverlay(identifier, o =>
                    o.MoveAndResize(
                        new Point(aperture.CenterX, aperture.CenterY),
                        aperture.Width,
                        aperture.Height,
                        aperture.Rotation));
            }
        }
        
        ShowOverlay(identifier);
    }

    private void UpdateOverlayColorsForAutoMode(bool autoEnabled)
    {
        var apertureOverlays = Overlays.OfType<BeamDisplayApertureOverlay>();
        foreach (var overlay in apertureOverlays)
        {
            // The cast assumes every aperture overlay is editable, which holds for those
            // InitializeOverlays creates; any other kind would throw InvalidCastException.
            var editable = (BeamDisplayEditableApertureOverlay)overlay;
            
            editable.IsEditable = !autoEnabled;
        }
        
        if (autoEnabled)
        {
            SetOverlayColor(RingApertureOverlayIdentifier, Colors.Gold);
            SetOverlayColor(CoreApertureOverlayIdentifier, Colors.Gold);            
        }
        else
        {
            SetOverlayColor(RingApertureOverlayIdentifier, RING_STROKE_COLOR);
            SetOverlayColor(CoreApertureOverlayIdentifier, CORE_STROKE_COLOR);    
        }
    }

    private void ResetCursorPositionAndAngle()
    {
        // Only the cursor angle is set back to 0 through the adapter; the cursor position is not
        // changed here.
        Adapter.OverrideCursorAngle(0.0);
    }

    #endregion
}
