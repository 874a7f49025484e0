/*
 * Connects a cross-section cursor and the frame pipeline to a beam display view. Subscribe
 * registers a change router on the cross section and registers the adapter as an immediate frame
 * computer. Frames then arrive through ReceiveFrame, are copied into a FrameDisplay and pushed to
 * FrameChanged. Cross-section position and tracking changes reach the adapter through the router
 * and come out on CursorPositionChanged and IsCursorEnabledChange. Subscribe and Unsubscribe share
 * a one-slot semaphore and do nothing when already in the requested state, and disposing
 * unsubscribes. Intensity lookups read the current frame and convert values with translators taken
 * from the results provider in the constructor.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Extensions;
using RingCoreProfiler.Interfaces.ResultEngine;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.BeamDisplay;
using RingCoreProfiler.Shared;
using Fenreria.UI.Client.Results;

// ReSharper disable VirtualMemberCallInConstructor

namespace RingCoreProfiler.Views.UI.Adapters;

public class RingCoreBeamDisplayAdapter : AsyncDisposableBase, IBeamDisplayAdapter, IFrameComputer
{
    private readonly Subject<bool> _isSubscribedChange;
    /// <summary>
    /// Single-slot gate, so the IsSubscribed check and the adding or removing of callbacks happen
    /// as one step even when Subscribe and Unsubscribe race.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly ISubject<bool> _cursorEnabled;
    private readonly ISubject<(Point Position, double Angle)> _cursorPositionChangedSubject;
    private readonly ISubject<FrameDisplay> _dataChangedSubject;
    private readonly ISubject<int> _dataSubtractionOffsetSubject;
    private readonly ITranslateResults _degreeTranslator;
    private readonly ICrossSection _crossSection;
    private readonly IManageFrameComputersImmediate _manageFrameComputers;
    private CrossSectionChangeRouter _crossSectionChangeRouter;
    /// <summary>
    /// Last frame passed to ReceiveFrame; CurrentFrame is the display copy built from it.
    /// </summary>
    private IFrame? _lastReceivedFrame;
    private readonly IXCoordTranslator _xTranslator;
    private readonly IYCoordTranslator _yTranslator;

    /// <summary>
    /// A new GUID per instance, so two adapters never share a key.
    /// </summary>
    public string UniqueKey { get; } = Guid.NewGuid().ToString();

    public RingCoreBeamDisplayAdapter(
        ICrossSection crossSection,
        IResultsProvider resultsProvider,
        IManageFrameComputersImmediate manageFrameComputers)
    {
        _isSubscribedChange = new Subject<bool>().DisposeWith(this);
        _crossSection = crossSection;
        // A null resultsProvider fails here, while crossSection and manageFrameComputers are
        // stored unchecked and would only fail once Subscribe or a cursor override touches them.
        ResultsProvider = resultsProvider ?? throw new ArgumentNullException(nameof(resultsProvider));
        _manageFrameComputers = manageFrameComputers;
        _dataChangedSubject = new Subject<FrameDisplay>();
        _cursorPositionChangedSubject = new Subject<(Point Position, double Angle)>();
        _cursorEnabled = new Subject<bool>();
        _dataSubtractionOffsetSubject = new Subject<int>();
        ProcessingFinished = resultsProvider.ResultsCalculated;

        // The router forwards the cross section's position and tracking events to the two handlers
        // below, but only after AddSubscriptions registers it with the cross section.
        _crossSectionChangeRouter = new CrossSectionChangeRouter();
        _crossSectionChangeRouter.CrossSectionPositionChange += WhenCursorPositionChanges;
        _crossSectionChangeRouter.CrossSectionTrackingChange += WhenCursorTrackingChanges;

        // Translators are resolved once by key: Translator turns raw pixel values into intensity
        // units, the x and y translators convert positions, and the degree translator converts
        // angles.
        Translator = resultsProvider.GetTranslator<IPETranslator>(ResultTranslatorInterfaces.PE_TRANSLATOR.ToString());
        _xTranslator = resultsProvider.GetTranslator<IXCoordTranslator>(ResultTranslatorInterfaces.XCOORD_TRANSLATOR.ToString());
        _yTranslator = resultsProvider.GetTranslator<IYCoordTranslator>(ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString());
        _degreeTranslator = resultsProvider.GetTranslator<ITranslateResults>(ResultTranslatorInterfaces.DEGREE_TRANSLATOR.ToString());
    }

    protected IResultsProvider ResultsProvider { get; }
    public FrameDisplay? CurrentFrame { get; private set; }

    public bool IsSubscribed { get; private set; }
    public IObservable<bool> IsSubscribedChange => _isSubscribedChange;

    public IObservable<FrameDisplay> FrameChanged
    {
        get
        {
            return _dataChangedSubject;
        }
    }

    public IObservable<(Point Position, double Angle)> CursorPositionChanged
    {
        get
        {
            return _cursorPositionChangedSubject;
        }
    }

    public IObservable<BeamDisplayApertureOverlay?> ManualApertureChanged
    {
        get
        {
            return new Subject<BeamDisplayApertureOverlay?>();
        }
    }

    public IObservable<BeamDisplayApertureOverlay?> AutoApertureChanged
    {
        get
        {
            return new Subject<BeamDisplayApertureOverlay?>();
        }
    }

    public IObservable<bool> IsCursorEnabledChange
    {
        get
        {
            return _cursorEnabled;
        }
    }

    public IObservable<Unit> ProcessingFinished { get; }

    public Point CursorPosition { get; private set; }

    public double CursorAngle { get; private set; }

    public bool IsCursorEnabled { get; private set; }

    /// <inheritdoc />
    public async Task Subscribe()
    {
        // Disposing the returned handle at scope end releases the gate on both the early return
        // and the normal path.
        using var _ = await _gate.WaitAsyncAsDisposable().ConfigureAwait(false);
        if (IsSubscribed)
        {
            return;
        }

        // Callbacks are registered before the flag is set and true is published, so an
        // IsSubscribedChange observer sees the adapter already wired.
        AddSubscriptions();
        IsSubscribed = true;
        _isSubscribedChange.OnNext(true);
    }

    /// <inheritdoc />
    public async Task Unsubscribe()
    {
        using var _ = await _gate.WaitAsyncAsDisposable().ConfigureAwait(false);
        if (!IsSubscribed)
        {
            return;
        }

        RemoveSubscriptions();
        IsSubscribed = false;
        _isSubscribedChange.OnNext(false);
    }

    void ISubscribable.Unsubscribe()
    {
        // The synchronous interface members block on the async versions, so they also wait on the
        // gate.
        AsyncHelper.RunSync(Unsubscribe);
    }

    void ISubscribable.Subscribe()
    {
        AsyncHelper.RunSync(Subscribe);
    }

    public virtual void OverrideCursorPosition(Point? value)
    {
        if (value.HasValue)
        {
            // Only the cross section is written; CursorPosition changes solely in UpdateCursor,
            // which runs when the router reports a position change.
            _crossSection.Center = value.Value;
        }
    }

    public virtual void OverrideCursorAngle(double? value)
    {
        if (value.HasValue)
        {
            _crossSection.Rotation = value.Value;
        }
    }

    public void SetCursorTracking(CrosshairTracking tracking)
    {
    }

    public PositionalIntensity? GetIntensityAtPosition(Point? position)
    {
        // Null when there is no frame yet or no position is given; an existing frame with empty
        // data instead gets an empty PositionalIntensity below.
        if (CurrentFrame is null || !position.HasValue)
        {
            return null;
        }
        
        return GetIntensityAtPosition(CurrentFrame, position.Value);
    }

    public virtual Point TranslatePositionFromView(Point point)
    {
        // Shifts by half a pixel and is the exact inverse of TranslatePositionToView, e.g. view
        // (3.5, 2.5) becomes (3, 2) and back.
        return new Point(point.X - 0.5, point.Y - 0.5);
    }

    public virtual Point TranslatePositionToView(Point point)
    {
        return new Point(point.X + 0.5, point.Y + 0.5);
    }

    public double TranslateAngleFromView(double angle)
    {
        // The sign is flipped both ways, so a base angle the translator maps to 30 is shown as -30
        // and converting back restores it.
        return -_degreeTranslator.TranslateToBase(angle);
    }

    public double TranslateAngleToView(double angle)
    {
        return -_degreeTranslator.Translate(angle);
    }

    public IPETranslator Translator { get; }

    private void WhenCursorTrackingChanges(object sender)
    {
        // Events from any sender other than a cross section are ignored.
        if (sender is not ICrossSection)
        {
            return;
        }

        // Any tracking other than DISABLED counts as enabled.
        IsCursorEnabled = _crossSection.Tracking != CrossSectionTracking.DISABLED;
        _cursorEnabled.OnNext(IsCursorEnabled);
    }

    protected override async ValueTask DisposeAsync(bool disposing)
    {
        // Unsubscribing only on the disposing path detaches the router and frame registration
        // before base disposal.
        if (disposing)
        {
            await Unsubscribe()
                .ConfigureAwait(false);
        }

        await base.DisposeAsync(disposing)
            .ConfigureAwait(false);
    }

    protected virtual void AddSubscriptions()
    {
        _crossSection.AddCallback(_crossSectionChangeRouter);
        // A refresh is requested through the router right after adding it, before the adapter
        // joins the frame computers.
        _crossSection.EventRefresh(_crossSectionChangeRouter);

        // After this, frames are delivered through ReceiveFrame.
        _manageFrameComputers.AddFrameComputerImmediate(this);
    }

    protected virtual void RemoveSubscriptions()
    {
        _crossSection.RemoveCallback(_crossSectionChangeRouter);
        _manageFrameComputers.RemoveFrameComputerImmediate(this);
    }

    protected void UpdateAutoAperture(Point center, Size size, ApertureShape apertureShape, double? rotation)
    {
    }

    protected void UpdateFrame(IFrame? frame)
    {
        // A null frame clears CurrentFrame and publishes null to FrameChanged.
        CurrentFrame = frame is not null
            ? new FrameDisplay(
                frame.Width,
                frame.Height,
                frame.HasData,
                frame.SubtractionOffset,
                frame.TimeStamp,
                frame.Data
            )
            : null;
        // The subtraction offset falls back to 0 when there is no frame.
        _dataSubtractionOffsetSubject.OnNext(frame?.SubtractionOffset ?? 0);
        _dataChangedSubject.OnNext(CurrentFrame);
    }

    protected void UpdateManualAperture(Point center, Size size, ApertureShape apertureShape, double? rotation)
    {
    }

    private PositionalIntensity GetIntensityAtPosition(FrameDisplay frame, Point position)
    {
        var data = frame?.GetData();
        // Missing or empty data, or a NaN or infinite coordinate, yields zero points with null
        // datum and intensity while units are still filled in.
        if (data == null
            || data.Length == 0
            || double.IsNaN(position.Y)
            || double.IsInfinity(position.Y)
            || double.IsNaN(position.X)
            || double.IsInfinity(position.X))
        {
            return new PositionalIntensity(
                new Point(),
                new Point(),
                GetCoordinateUnits(),
                null,
                null,
                Translator.Units);
        }

        // The position is shifted by +0.5, clamped to the frame and truncated. For a 10x5 frame,
        // (-0.2, 3.7) becomes (0.3, 4.2), giving row 4 and column 0, and index 4*10+0 = 40.
        var translated = TranslatePositionToView(position);
        var row = (int)Math.Min(Math.Max(translated.Y, 0), frame!.Height - 1);
        var column = (int)Math.Min(Math.Max(translated.X, 0), frame.Width - 1);

        // Data is read row-major, so this needs at least Width*Height values.
        var datum = data[(row * frame.Width) + column];
        var intensity = Translator.Translate(datum);
        
        // The reported coordinate uses the unshifted position, not the clamped pixel.
        var coordinate = TranslateCoordinate(
            new Point(position.X, position.Y)
        );

        return new PositionalIntensity(
            position,
            coordinate,
            GetCoordinateUnits(),
            datum,
            intensity,
            Translator.Units);
    }

    protected virtual Point TranslateCoordinate(Point coordinate)
    {
        return new Point(
            _xTranslator.Translate(coordinate.X),
            _yTranslator.Translate(coordinate.Y)
        );
    }

    protected virtual string GetCoordinateUnits()
    {
        // The x translator's units label both axes.
        return _xTranslator.Units;
    }

    private void UpdateCursor()
    {
        // Values are read from the cross section itself, so the handler's point and angle
        // arguments are not used.
        CursorPosition = _crossSection.Center;
        CursorAngle = _crossSection.Rotation;

        _cursorPositionChangedSubject.OnNext((_crossSection.Center, _crossSection.Rotation));
    }

    private void WhenCursorPositionChanges(Point p, double angle)
    {
        UpdateCursor();
    }

    #region FrameComputer

    /// <inheritdoc />
    public FrameComputingPriority ComputingPriority => FrameComputingPriority.RESULT;

    /// <inheritdoc />
    public void ReceiveFrame(IFrame frame)
    {
        // ComputeFrame does nothing, so all frame work happens here, on the caller's thread, as
        // each frame arrives.
        _lastReceivedFrame = frame;
        UpdateFrame(_lastReceivedFrame);
    }

    /// <inheritdoc />
    public void ComputeFrame()
    {
    }

    #endregion FrameComputer
}
