/*
 * Holds the overlays that a beam display draws over its frames, and the names that tell them
 * apart. An overlay is found by its identifier, which compares by name alone and can be made
 * straight from a string. Every settable property goes through RaiseAndSetIfChanged, so anything
 * bound to an overlay hears of each real change. The aperture, editable aperture, polyline and
 * profile types each add their own geometry to the shared visibility and colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ReactiveUI;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// The name of an overlay of a beam display; two identifiers of one name are the same overlay.
    /// </summary>
    public sealed class BeamDisplayOverlayIdentifier : IEquatable<BeamDisplayOverlayIdentifier>
    {
        public BeamDisplayOverlayIdentifier(string name)
        {
            // Rejecting null here keeps Name non-null, which GetHashCode and the equality below
            // rely on.
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        /// <summary>
        /// Lets callers pass a plain string wherever an identifier is expected; a null string still
        /// throws through the constructor.
        /// </summary>
        public static implicit operator BeamDisplayOverlayIdentifier(string name) => new BeamDisplayOverlayIdentifier(name);

        /// <summary>
        /// The static object.Equals treats two nulls as equal and one null as unequal, and only
        /// otherwise calls the Equals override below.
        /// </summary>
        public static bool operator ==(BeamDisplayOverlayIdentifier left, BeamDisplayOverlayIdentifier right) => Equals(left, right);

        public static bool operator !=(BeamDisplayOverlayIdentifier left, BeamDisplayOverlayIdentifier right) => !Equals(left, right);

        /// <summary>
        /// Names are compared ordinally and case-sensitively, so "Aperture" and "aperture" are
        /// different overlays.
        /// </summary>
        public bool Equals(BeamDisplayOverlayIdentifier other) => other is object && Name == other.Name;

        public override bool Equals(object obj) => Equals(obj as BeamDisplayOverlayIdentifier);

        /// <summary>
        /// The hash comes from Name alone, matching Equals, so equal identifiers hash alike in
        /// dictionaries and sets.
        /// </summary>
        public override int GetHashCode() => Name.GetHashCode();

        public override string ToString() => Name;
    }

    public enum BeamDisplayApertureOverlayType
    {
        Rectangle,
        Ellipse
    }

    public enum ProfileSeriesOverlayOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Something drawn over the beam display in frame pixels: shown or hidden, in its colour.
    /// </summary>
    public abstract class BeamDisplayOverlay : ReactiveObject
    {
        /// <summary>
        /// A new overlay starts shown and drawn in white.
        /// </summary>
        private bool _isVisible = true;
        private Color _color = Colors.White;

        protected BeamDisplayOverlay(BeamDisplayOverlayIdentifier identifier)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        }

        public BeamDisplayOverlayIdentifier Identifier { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public Color Color
        {
            get => _color;
            set => this.RaiseAndSetIfChanged(ref _color, value);
        }
    }

    /// <summary>
    /// An aperture drawn over the beam display: its centre and size in frame pixels, a rotation in degrees, or none.
    /// </summary>
    public class BeamDisplayApertureOverlay : BeamDisplayOverlay
    {
        private Point _center;
        private double _width;
        private double _height;
        /// <summary>
        /// The constructor leaves the rotation unset, so an aperture has no rotation until one is
        /// assigned.
        /// </summary>
        private double? _rotation;

        public BeamDisplayApertureOverlay(BeamDisplayOverlayIdentifier identifier, BeamDisplayApertureOverlayType type, Point center, double width, double height)
            : base(identifier)
        {
            Type = type;
            _center = center;
            _width = width;
            _height = height;
        }

        public BeamDisplayApertureOverlayType Type { get; }

        public Point Center
        {
            get => _center;
            set => this.RaiseAndSetIfChanged(ref _center, value);
        }

        public double Width
        {
            get => _width;
            set => this.RaiseAndSetIfChanged(ref _width, value);
        }

        public double Height
        {
            get => _height;
            set => this.RaiseAndSetIfChanged(ref _height, value);
        }

        public double? Rotation
        {
            get => _rotation;
            set => this.RaiseAndSetIfChanged(ref _rotation, value);
        }

        /// <summary>
        /// Each of the four assignments raises its own notification, and only when its value
        /// differs. An observer can therefore see a new centre alongside the old size before the
        /// later assignments run.
        /// </summary>
        public void MoveAndResize(Point center, double width, double height, double? rotation)
        {
            Center = center;
            Width = width;
            Height = height;
            Rotation = rotation;
        }
    }

    /// <summary>
    /// An aperture that the user may move and resize on the display while it is editable; the view says while he drags
    /// or resizes it.
    /// </summary>
    public class BeamDisplayEditableApertureOverlay : BeamDisplayApertureOverlay
    {
        /// <summary>
        /// An editable aperture starts editable, and neither dragging nor resizing.
        /// </summary>
        private bool _isEditable = true;
        private bool _isDragging;
        private bool _isResizing;

        public BeamDisplayEditableApertureOverlay(BeamDisplayOverlayIdentifier identifier, BeamDisplayApertureOverlayType type, Point center, double width, double height)
            : base(identifier, type, center, width, height)
        {
        }

        public bool IsEditable
        {
            get => _isEditable;
            set => this.RaiseAndSetIfChanged(ref _isEditable, value);
        }

        public bool IsDragging
        {
            get => _isDragging;
            set => this.RaiseAndSetIfChanged(ref _isDragging, value);
        }

        public bool IsResizing
        {
            get => _isResizing;
            set => this.RaiseAndSetIfChanged(ref _isResizing, value);
        }
    }

    /// <summary>
    /// A line through points drawn over the display, placed in the viewport given (none: the whole display).
    /// </summary>
    public class BeamDisplayPolylineOverlay : BeamDisplayOverlay
    {
        private IReadOnlyList<Point> _points;
        private Rect? _viewport;

        public BeamDisplayPolylineOverlay(BeamDisplayOverlayIdentifier identifier, IEnumerable<Point> points)
            : base(identifier)
        {
            // ToList takes the points in as a new list, so later changes to the caller's sequence
            // do not reach the overlay; a null sequence throws.
            _points = points.ToList();
        }

        public IReadOnlyList<Point> Points
        {
            get => _points;
            // The setter is private, so points change only through ChangePoints.
            private set => this.RaiseAndSetIfChanged(ref _points, value);
        }

        public Rect? Viewport
        {
            get => _viewport;
            private set => this.RaiseAndSetIfChanged(ref _viewport, value);
        }

        /// <summary>
        /// Each call builds a new list, so the reference always differs and a change is raised even
        /// when the points are the same as before.
        /// </summary>
        public void ChangePoints(IEnumerable<Point> points) => Points = points.ToList();

        /// <summary>
        /// Passing null puts the line back over the whole display.
        /// </summary>
        public void ChangeViewport(Rect? viewport) => Viewport = viewport;
    }

    /// <summary>
    /// A profile drawn over the display along its orientation.
    /// </summary>
    public class BeamDisplayProfileOverlay : BeamDisplayPolylineOverlay
    {
        public BeamDisplayProfileOverlay(BeamDisplayOverlayIdentifier identifier, ProfileSeriesOverlayOrientation orientation, IEnumerable<Point> points)
            : base(identifier, points)
        {
            // The orientation is fixed once the profile is built, while its points can still
            // change through ChangePoints.
            Orientation = orientation;
        }

        public ProfileSeriesOverlayOrientation Orientation { get; }
    }
}
