using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;

namespace EvsaLix.UI
{
    /// <summary>
    /// Something that listens to a source only between Subscribe and Unsubscribe.
    /// </summary>
    public interface ISubscribable
    {
        void Subscribe();

        void Unsubscribe();
    }
}

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// One frame as a beam display draws it: its size, its pixels (row by row) and when it was taken.
    /// </summary>
    public sealed class FrameDisplay
    {
        private readonly int[] _data;

        public FrameDisplay(int width, int height, bool hasData, int subtractionOffset, DateTime timeStamp, int[] data)
        {
            Width = width;
            Height = height;
            HasData = hasData;
            SubtractionOffset = subtractionOffset;
            TimeStamp = timeStamp;
            _data = data;
        }

        public int Width { get; }

        public int Height { get; }

        public bool HasData { get; }

        public int SubtractionOffset { get; }

        public DateTime TimeStamp { get; }

        public int[] GetData() => _data;
    }

    /// <summary>
    /// The reading at a place of the frame: the place in pixels and in the user's units, and the pixel's value raw
    /// and in the user's units (no value where the frame holds none).
    /// </summary>
    public sealed class PositionalIntensity
    {
        public PositionalIntensity(Point? position, Point translatedPosition, string positionUnits, int? value, double? translatedValue, string valueUnits)
        {
            Position = position;
            TranslatedPosition = translatedPosition;
            PositionUnits = positionUnits;
            Value = value;
            TranslatedValue = translatedValue;
            ValueUnits = valueUnits;
        }

        public Point? Position { get; }

        public Point TranslatedPosition { get; }

        public string PositionUnits { get; }

        public int? Value { get; }

        public double? TranslatedValue { get; }

        public string ValueUnits { get; }
    }
}

namespace EvsaLix.UI.Adapters
{
    using EvsaLix.UI.BeamDisplay;

    /// <summary>
    /// What a beam display shows, as streams: the frames, the cursor and the apertures, while it is subscribed.
    /// </summary>
    public interface IBeamDisplayAdapter : ISubscribable
    {
        bool IsSubscribed { get; }

        IObservable<bool> IsSubscribedChange { get; }

        FrameDisplay CurrentFrame { get; }

        IObservable<FrameDisplay> FrameChanged { get; }

        Point CursorPosition { get; }

        double CursorAngle { get; }

        IObservable<(Point Position, double Angle)> CursorPositionChanged { get; }

        bool IsCursorEnabled { get; }

        IObservable<bool> IsCursorEnabledChange { get; }

        IObservable<BeamDisplayApertureOverlay> ManualApertureChanged { get; }

        IObservable<BeamDisplayApertureOverlay> AutoApertureChanged { get; }

        IObservable<Unit> ProcessingFinished { get; }

        void OverrideCursorPosition(Point? value);

        void OverrideCursorAngle(double? value);

        PositionalIntensity GetIntensityAtPosition(Point? position);

        Point TranslatePositionFromView(Point point);

        Point TranslatePositionToView(Point point);

        double TranslateAngleFromView(double angle);

        double TranslateAngleToView(double angle);
    }
}
