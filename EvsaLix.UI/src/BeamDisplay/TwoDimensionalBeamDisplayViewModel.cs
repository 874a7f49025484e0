using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.Docking;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// How the cursor of a beam display answers the mouse: not at all, or moved to where the user clicks.
    /// </summary>
    public enum CursorMode
    {
        None,
        Click
    }

    /// <summary>
    /// The settings that the program's beam displays share (one instance for all of them).
    /// </summary>
    public interface IBeamDisplaySettings
    {
    }

    public class BeamDisplaySettings : IBeamDisplaySettings
    {
    }

    /// <summary>
    /// The 2D beam display: the frames and the cursor that its adapter gives while the display is shown, and the
    /// overlays (apertures, profiles) drawn over them. A derived display adds its overlays and moves them at each end of
    /// the result engine's processing.
    /// </summary>
    public abstract class TwoDimensionalBeamDisplayViewModel<TAdapter> : ViewModelBase, IVisibleAware
        where TAdapter : class, IBeamDisplayAdapter
    {
        private FrameDisplay _currentFrame;
        private Point? _cursorPosition;
        private double _cursorAngle;
        private CursorMode _cursorMode;
        private bool _isVisible;

        protected TwoDimensionalBeamDisplayViewModel(TAdapter adapter, IBeamDisplaySettings settings)
        {
            Adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));

            adapter.FrameChanged.Subscribe(frame => CurrentFrame = frame).DisposeWith(this);
            adapter.CursorPositionChanged.Subscribe(cursor =>
            {
                CursorPosition = cursor.Position;
                CursorAngle = cursor.Angle;
            }).DisposeWith(this);
            adapter.ProcessingFinished.Subscribe(_ => FinishProcessing(CurrentFrame != null)).DisposeWith(this);

            // The display listens to its adapter (frames, cursor) only while it is shown.
            this.WhenAnyValue(x => x.IsVisible).Subscribe(visible =>
            {
                if (visible)
                {
                    adapter.Subscribe();
                }
                else
                {
                    adapter.Unsubscribe();
                }
            }).DisposeWith(this);
        }

        public TAdapter Adapter { get; }

        public IBeamDisplaySettings Settings { get; }

        public abstract string Name { get; }

        public FrameDisplay CurrentFrame
        {
            get => _currentFrame;
            private set => UpdateProperty(ref _currentFrame, value);
        }

        /// <summary>
        /// The cursor's centre in frame pixels, none before the adapter has told it.
        /// </summary>
        public Point? CursorPosition
        {
            get => _cursorPosition;
            private set => UpdateProperty(ref _cursorPosition, value);
        }

        /// <summary>
        /// The cursor's rotation in degrees.
        /// </summary>
        public double CursorAngle
        {
            get => _cursorAngle;
            private set => UpdateProperty(ref _cursorAngle, value);
        }

        public CursorMode CursorMode
        {
            get => _cursorMode;
            set => UpdateProperty(ref _cursorMode, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        public ObservableCollection<BeamDisplayOverlay> Overlays { get; } = new ObservableCollection<BeamDisplayOverlay>();

        /// <summary>
        /// Each end of the result engine's processing, with whether the display holds a frame.
        /// </summary>
        protected virtual void FinishProcessing(bool hasFrame)
        {
        }

        protected void AddOverlay(BeamDisplayOverlay overlay) => Overlays.Add(overlay ?? throw new ArgumentNullException(nameof(overlay)));

        protected void ShowOverlay(BeamDisplayOverlayIdentifier identifier) => ForEachOverlay<BeamDisplayOverlay>(identifier, o => o.IsVisible = true);

        protected void HideOverlay(BeamDisplayOverlayIdentifier identifier) => ForEachOverlay<BeamDisplayOverlay>(identifier, o => o.IsVisible = false);

        protected void SetOverlayColor(BeamDisplayOverlayIdentifier identifier, Color color) => ForEachOverlay<BeamDisplayOverlay>(identifier, o => o.Color = color);

        protected void UpdateApertureOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayApertureOverlay> update) =>
            ForEachOverlay(identifier, update);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Adapter.Unsubscribe();
            }

            base.Dispose(disposing);
        }

        private void ForEachOverlay<T>(BeamDisplayOverlayIdentifier identifier, Action<T> action) where T : BeamDisplayOverlay
        {
            foreach (var overlay in Overlays.OfType<T>().Where(o => o.Identifier == identifier).ToList())
            {
                action(overlay);
            }
        }
    }
}
