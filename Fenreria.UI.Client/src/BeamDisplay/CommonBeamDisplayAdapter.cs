/*
 * Adapts a cursor, optional auto and manual apertures and a results provider into observable
 * streams that a beam display can bind to: frames, cursor position and angle, cursor enablement
 * and aperture overlays. The constructor builds routers and looks up translators. Callbacks are
 * attached to the cursor, apertures and coordinate translators only between Subscribe and
 * Unsubscribe, and a single-slot semaphore serializes those two calls. Subclasses push frames
 * through UpdateFrame, and router callbacks turn source changes into overlay or cursor emissions,
 * with angles sign-flipped through the degree translator. Intensity lookups read the current frame
 * at a clamped pixel and translate both the value and the coordinates into display units.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.BeamDisplay;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Results;


namespace Fenreria.UI.Client.BeamDisplay
{
    public abstract class CommonBeamDisplayAdapter : AsyncDisposableBase, IBeamDisplayAdapter
    {
        /// <summary>
        /// Single-permit gate, so that Subscribe and Unsubscribe run one at a time and the
        /// IsSubscribed check cannot interleave with adding or removing callbacks.
        /// </summary>
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);

        #region Fields

        /// <summary>
        /// Null when no auto aperture was given, and its router is then null too; every later use
        /// checks for this.
        /// </summary>
        private readonly IAutoAperture _autoAperture;
        private readonly ISubject<BeamDisplayApertureOverlay> _autoApertureChangedSubject;
        private readonly ApertureChangeRouter _autoApertureChangeRouter;
        private readonly ICursor _cursor;
        private readonly ISubject<bool> _cursorEnabled;
        private readonly ISubject<(Point, double)> _cursorPositionChangedSubject;
        private readonly CursorChangeRouter _cursorRouter;
        private readonly ISubject<FrameDisplay> _dataChangedSubject;
        private readonly ISubject<int> _dataSubtractionOffsetSubject;
        private readonly ITranslateResults _degreeTranslator;
        private readonly Subject<bool> _isSubscribedChange;
        /// <summary>
        /// Shared by the x and y translators; any state change reported through it republishes the
        /// cursor.
        /// </summary>
        private readonly TranslatedResultStateChangeRouter _lengthTranslatorRouter;
        private readonly IManualAperture _manualAperture;
        private readonly ISubject<BeamDisplayApertureOverlay> _manualApertureChangedSubject;
        private readonly ApertureChangeRouter _manualApertureChangeRouter;
        private readonly IXCoordTranslator _xTranslator;
        private readonly IYCoordTranslator _yTranslator;

        #endregion

        #region Constructors

        /// <summary>
        /// These overloads forward to the four-argument constructor, passing null for the apertures
        /// that are not given.
        /// </summary>
        protected CommonBeamDisplayAdapter(ICursor cursor, IResultsProvider resultsProvider)
            : this(cursor, resultsProvider, null, null)
        {
        }

        protected CommonBeamDisplayAdapter(ICursor cursor, IResultsProvider resultsProvider, IAutoAperture autoAperture)
            : this(cursor, resultsProvider, autoAperture, null)
        {
        }

        protected CommonBeamDisplayAdapter(
            ICursor cursor,
            IResultsProvider resultsProvider,
            IManualAperture manualAperture)
            : this(cursor, resultsProvider, null, manualAperture)
        {
        }
        #endregion

        protected CommonBeamDisplayAdapter(
            ICursor cursor,
            IResultsProvider resultsProvider,
            IAutoAperture autoAperture,
            IManualAperture manualAperture)
        {
            // Tied to this instance's disposal through DisposeWith.
            _isSubscribedChange = new Subject<bool>().DisposeWith(this);

            // A null results provider throws here, before the cursor is checked;
            // ProcessingFinished and all four translators below are read from it.
            ResultsProvider = resultsProvider ?? throw new ArgumentNullException("resultsProvider");

            _dataChangedSubject = new Subject<FrameDisplay>();
            _cursorPositionChangedSubject = new Subject<(Point, double)>();
            _cursorEnabled = new Subject<bool>();
            _dataSubtractionOffsetSubject = new Subject<int>();
            _manualApertureChangedSubject = new Subject<BeamDisplayApertureOverlay>();
            _autoApertureChangedSubject = new Subject<BeamDisplayApertureOverlay>();

            // Exposes the provider's ResultsCalculated stream directly, so it is not gated by this
            // adapter's subscription state.
            ProcessingFinished = resultsProvider.ResultsCalculated;

            _cursor = cursor ?? throw new ArgumentNullException("cursor");

            // The cursor router is built here but handed to the cursor only in AddSubscriptions.
            _cursorRouter = new CursorChangeRouter();
            _cursorRouter.CursorPositionChange += WhenCursorPositionChanges;
            _cursorRouter.CursorTrackingChange += WhenCursorTrackingChanges;

            // Translators are looked up by the string form of each enum key: intensity for pixel
            // values, x and y for coordinates, and degree for angles.
            Translator = resultsProvider.GetTranslator<ITranslateResults>(ResultTranslatorInterfaces.INTENSITY_TRANSLATOR.ToString());
            _xTranslator = resultsProvider.GetTranslator<IXCoordTranslator>(ResultTranslatorInterfaces.XCOORD_TRANSLATOR.ToString());
            _yTranslator = resultsProvider.GetTranslator<IYCoordTranslator>(ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString());
            _degreeTranslator = resultsProvider.GetTranslator<ITranslateResults>(ResultTranslatorInterfaces.DEGREE_TRANSLATOR.ToString());

            // When the x translator supports server changes, EventRefresh receives this router
            // already during construction, so a StateChange can republish the cursor even before
            // Subscribe.
            _lengthTranslatorRouter = new TranslatedResultStateChangeRouter();
            _lengthTranslatorRouter.StateChange += sender => UpdateCursor();

            (_xTranslator as ISupportServerChange)?.EventRefresh(_lengthTranslatorRouter);

            if (autoAperture != null)
            {
                _autoAperture = autoAperture;
                // Dimension changes and shape changes go to the same handler, which rebuilds the
                // whole overlay from the aperture's current values; the manual aperture below is
                // wired the same way.
                _autoApertureChangeRouter = new ApertureChangeRouter();
                _autoApertureChangeRouter.DimensionsChange += WhenAutoApertureChanges;
                _autoApertureChangeRouter.ShapeChange += WhenAutoApertureChanges;
            }

            if (manualAperture != null)
            {
                _manualAperture = manualAperture;
                _manualApertureChangeRouter = new ApertureChangeRouter();
                _manualApertureChangeRouter.DimensionsChange += WhenManualApertureChanges;
                _manualApertureChangeRouter.ShapeChange += WhenManualApertureChanges;
            }
        }

        #region Public Properties

        protected IResultsProvider ResultsProvider { get; }
        public FrameDisplay CurrentFrame { get; private set; }
        public bool IsSubscribed { get; private set; }
        public IObservable<bool> IsSubscribedChange => _isSubscribedChange;
        public IObservable<FrameDisplay> FrameChanged => _dataChangedSubject;
        public IObservable<(Point, double)> CursorPositionChanged => _cursorPositionChangedSubject;
        public IObservable<BeamDisplayApertureOverlay> ManualApertureChanged => _manualApertureChangedSubject;
        public IObservable<BeamDisplayApertureOverlay> AutoApertureChanged => _autoApertureChangedSubject;
        public IObservable<bool> IsCursorEnabledChange => _cursorEnabled;
        public IObservable<Unit> ProcessingFinished { get; }
        public Point CursorPosition { get; private set; }
        public double CursorAngle { get; private set; }
        public bool IsCursorEnabled { get; private set; }
        public ITranslateResults Translator { get; }
        #endregion

        #region Subscribable
        /// <summary>
        /// Idempotent: a second call while subscribed returns without adding callbacks twice, and
        /// true is pushed on IsSubscribedChange only on the actual transition.
        /// </summary>
        public async Task Subscribe()
        {
            using (await _gate.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (IsSubscribed)
                {
                    return;
                }

                // Runs inside the gate before the flag is set, so an override that throws leaves
                // IsSubscribed false and emits nothing.
                AddSubscriptions();

                IsSubscribed = true;
                _isSubscribedChange.OnNext(true);
            }
        }

        /// <summary>
        /// Mirror of Subscribe: does nothing unless subscribed, and emits false only after the
        /// callbacks have been removed.
        /// </summary>
        public async Task Unsubscribe()
        {
            using (await _gate.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (!IsSubscribed)
                {
                    return;
                }

                RemoveSubscriptions();
                IsSubscribed = false;
                _isSubscribedChange.OnNext(false);
            }
        }

        /// <summary>
        /// Synchronous interface form, which blocks the caller through AsyncHelper.RunSync until
        /// the async version finishes.
        /// </summary>
        void ISubscribable.Unsubscribe()
        {
            AsyncHelper.RunSync(Unsubscribe);
        }

        /// <inheritdoc />
        void ISubscribable.Subscribe()
        {
            // Blocks in the same way as the explicit Unsubscribe above.
            AsyncHelper.RunSync(Subscribe);
        }

        #endregion
        #region Cursor

        /// <summary>
        /// A null value is ignored. Only the cursor's Center is set here; CursorPosition and
        /// CursorPositionChanged change only when UpdateCursor runs, for example when the cursor
        /// reports back through the router.
        /// </summary>
        public virtual void OverrideCursorPosition(Point? value)
        {
            if (value.HasValue)
            {
                _cursor.Center = value.Value;
            }
        }

        /// <summary>
        /// The base class ignores the value; derived adapters may override this.
        /// </summary>
        public virtual void OverrideCursorAngle(double? value)
        {
        }

        /// <summary>
        /// Sets tracking on the cursor itself; IsCursorEnabled follows once the cursor reports the
        /// change to WhenCursorTrackingChanges.
        /// </summary>
        public void SetCursorTracking(CrosshairTracking tracking)
        {
            _cursor.Tracking = tracking;
        }

        #endregion

        #region Intensity

        /// <summary>
        /// Returns null when no frame has been received or no position is given; otherwise the
        /// private overload below does the lookup.
        /// </summary>
        public PositionalIntensity GetIntensityAtPosition(Point? position)
        {
            return CurrentFrame == null || !position.HasValue ? null : GetIntensityAtPosition(CurrentFrame, position.Value);
        }

        /// <summary>
        /// Shifts by half a pixel and is the inverse of TranslatePositionToView. Example: view
        /// (10.5, 3.5) becomes (10, 3), and converting back gives (10.5, 3.5) again.
        /// </summary>
        public virtual Point TranslatePositionFromView(Point point)
        {
            return new Point(point.X - 0.5, point.Y - 0.5);
        }

        public virtual Point TranslatePositionToView(Point point)
        {
            return new Point(point.X + 0.5, point.Y + 0.5);
        }

        #endregion

        #region Angle

        /// <summary>
        /// Converts through the degree translator's TranslateToBase and then flips the sign.
        /// Example: if TranslateToBase returns 30, this returns -30.
        /// </summary>
        public double TranslateAngleFromView(double angle)
        {
            return -_degreeTranslator.TranslateToBase(angle);
        }

        /// <summary>
        /// The reverse direction: Translate, then negate. This matches the rotation sign used for
        /// the aperture overlays.
        /// </summary>
        public double TranslateAngleToView(double angle)
        {
            return -_degreeTranslator.Translate(angle);
        }

        #endregion

        #region Events.Callback

        /// <summary>
        /// Callbacks from anything other than an ICursor are ignored. The cursor counts as enabled
        /// for every tracking mode except None.
        /// </summary>
        void WhenCursorTrackingChanges(object sender)
        {
            if (!(sender is ICursor cursor))
            {
                return;
            }

            IsCursorEnabled = cursor.Tracking != CrosshairTracking.None;
            _cursorEnabled.OnNext(IsCursorEnabled);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Unsubscribes before base disposal, so no router stays registered on the cursor, the
        /// apertures or the translators afterwards.
        /// </summary>
        protected override async ValueTask DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                await Unsubscribe().ConfigureAwait(false);
            }

            await base.DisposeAsync(disposing).ConfigureAwait(false);
        }

        /// <summary>
        /// Each source gets its callback before EventRefresh receives the same router, so whatever
        /// EventRefresh reports reaches handlers that are already wired. The cursor is refreshed
        /// after both apertures, and the x and y translators share one router.
        /// </summary>
        protected virtual void AddSubscriptions()
        {
            _cursor.AddCallback(_cursorRouter);

            if (_autoAperture != null)
            {
                _autoAperture.AddCallback(_autoApertureChangeRouter);
                _autoAperture.EventRefresh(_autoApertureChangeRouter);
            }

            if (_manualAperture != null)
            {
                _manualAperture.AddCallback(_manualApertureChangeRouter);
                _manualAperture.EventRefresh(_manualApertureChangeRouter);
            }

            _cursor.EventRefresh(_cursorRouter);

            (_xTranslator as ISupportServerChange)?.AddCallback(_lengthTranslatorRouter);
            (_yTranslator as ISupportServerChange)?.AddCallback(_lengthTranslatorRouter);
        }

        /// <summary>
        /// Undoes AddSubscriptions without calling any EventRefresh; the removal for an aperture is
        /// skipped when that aperture was not supplied.
        /// </summary>
        protected virtual void RemoveSubscriptions()
        {
            _cursor.RemoveCallback(_cursorRouter);
            _autoAperture?.RemoveCallback(_autoApertureChangeRouter);
            _manualAperture?.RemoveCallback(_manualApertureChangeRouter);

            (_xTranslator as ISupportServerChange)?.RemoveCallback(_lengthTranslatorRouter);
            (_yTranslator as ISupportServerChange)?.RemoveCallback(_lengthTranslatorRouter);
        }

        /// <summary>
        /// Publishes an overlay labelled "auto" with the shape converted to a display type; a null
        /// rotation means the overlay carries no rotation.
        /// </summary>
        protected void UpdateAutoAperture(Point center,
            Size size,
            ApertureShape apertureShape,
            double? rotation)
        {
            _autoApertureChangedSubject.OnNext(
                new BeamDisplayApertureOverlay("auto",
                    apertureShape.ToDisplayApertureType(),
                    new Point(center.X, center.Y),
                    size.Width,
                    size.Height)
                { Rotation = rotation });
        }

        /// <summary>
        /// Converts the frame to a FrameDisplay and publishes it, a null one included; a null frame
        /// gives a null CurrentFrame and a subtraction offset of 0. In Auto tracking the cursor is
        /// re-read and republished after every frame.
        /// </summary>
        protected void UpdateFrame(Interfaces.IFrame frame)
        {
            CurrentFrame = frame != null ? new FrameDisplay(frame.Width,
                frame.Height,
                frame.HasData,
                frame.SubtractionOffset,
                frame.TimeStamp,
                frame.Data) : null;
            _dataSubtractionOffsetSubject.OnNext(frame?.SubtractionOffset ?? 0);
            _dataChangedSubject.OnNext(CurrentFrame);

            if (_cursor.Tracking == CrosshairTracking.Auto)
            {
                UpdateCursor();
            }
        }

        /// <summary>
        /// Same as UpdateAutoAperture, but the overlay is labelled "manual" and sent on
        /// ManualApertureChanged.
        /// </summary>
        protected void UpdateManualAperture(Point center,
            Size size,
            ApertureShape apertureShape,
            double? rotation)
        {
            _manualApertureChangedSubject.OnNext(
                new BeamDisplayApertureOverlay("manual",
                    apertureShape.ToDisplayApertureType(),
                    new Point(center.X, center.Y),
                    size.Width,
                    size.Height)
                { Rotation = rotation });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Empty data or a NaN or infinite coordinate gives a result with default position and
        /// values that still carries both unit strings.
        /// </summary>
        PositionalIntensity GetIntensityAtPosition(FrameDisplay frame, Point position)
        {
            var data = frame?.GetData();

            if (data == null || data.Length == 0 || double.IsNaN(position.Y) || double.IsInfinity(position.Y) ||
                double.IsNaN(position.X) || double.IsInfinity(position.X))
            {
                return new PositionalIntensity(default, default, GetCoordinateUnits(), default, default, Translator.Units);
            }

            // The position is shifted by half a pixel, clamped into the frame and truncated to a
            // column and row.
            var pointAdj = TranslatePositionToView(position);
            var absoluteYPos = (int) Math.Min(Math.Max(pointAdj.Y, 0), frame.Height - 1);
            var absoluteXPos = (int) Math.Min(Math.Max(pointAdj.X, 0), frame.Width - 1);
            // Row-major index. Example: in a 4x3 frame, position (1.2, 1.6) shifts to (1.7, 2.1),
            // giving column 1, row 2 and index 2*4+1 = 9; position (5.7, -2) clamps to column 3,
            // row 0 and index 3.
            var value = data[absoluteYPos * frame.Width + absoluteXPos];
            var translatedValue = Translator.Translate(value);
            // Coordinates are translated from the position as passed in, not from the shifted or
            // clamped pixel.
            var translatedPosition = TranslateCoordinate(new Point(position.X, position.Y));

            return new PositionalIntensity(position, translatedPosition, GetCoordinateUnits(), value, translatedValue, Translator.Units);
        }

        /// <summary>
        /// Translates x and y independently, each with its own translator.
        /// </summary>
        protected virtual Point TranslateCoordinate(Point coordinate)
        {
            return new Point(_xTranslator.Translate(coordinate.X), _yTranslator.Translate(coordinate.Y));
        }

        /// <summary>
        /// The x translator's units stand for both axes.
        /// </summary>
        protected virtual string GetCoordinateUnits()
        {
            return _xTranslator.Units;
        }

        /// <summary>
        /// Reads the center and rotation from the cursor, stores them and publishes them, so the
        /// stream reflects the cursor's current state rather than any values a caller passes in.
        /// </summary>
        void UpdateCursor()
        {
            CursorPosition = _cursor.Center;
            CursorAngle = _cursor.Rotation;
            _cursorPositionChangedSubject.OnNext((_cursor.Center,
                _cursor.Rotation));
        }

        /// <summary>
        /// Skips senders that are not auto apertures, and apertures with zero width or height. The
        /// rotation is sign-flipped through the degree translator, and a result no larger than
        /// double.Epsilon in magnitude is sent as null.
        /// </summary>
        void WhenAutoApertureChanges(object sender)
        {
            if (!(sender is IAutoAperture autoAperture))
            {
                return;
            }

            if (Math.Abs(autoAperture.Width) < double.Epsilon || Math.Abs(autoAperture.Height) < double.Epsilon)
            {
                return;
            }

            var rotation = -_degreeTranslator.Translate(autoAperture.Rotation);

            UpdateAutoAperture(new Point(autoAperture.CenterX, autoAperture.CenterY),
                new Size(autoAperture.Width, autoAperture.Height),
                autoAperture.Shape,
                Math.Abs(rotation) > double.Epsilon ? rotation : null);
        }

        /// <summary>
        /// The point and angle passed in are ignored; UpdateCursor re-reads them from the cursor.
        /// </summary>
        void WhenCursorPositionChanges(Point p, double angle)
        {
            UpdateCursor();
        }

        /// <summary>
        /// Same filtering and rotation handling as WhenAutoApertureChanges, applied to the manual
        /// aperture.
        /// </summary>
        void WhenManualApertureChanges(object sender)
        {
            if (!(sender is IManualAperture manualAperture))
            {
                return;
            }

            if (Math.Abs(manualAperture.Width) < double.Epsilon || Math.Abs(manualAperture.Height) < double.Epsilon)
            {
                return;
            }

            var rotation = -_degreeTranslator.Translate(manualAperture.Rotation);

            UpdateManualAperture(new Point(manualAperture.CenterX, manualAperture.CenterY),
                new Size(manualAperture.Width, manualAperture.Height),
                manualAperture.Shape,
                Math.Abs(rotation) > double.Epsilon ? rotation : null);
        }

        #endregion
    }
}
