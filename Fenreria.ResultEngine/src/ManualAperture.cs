/*
 * Keeps a user-placed aperture on incoming frames. Its center, width and height are stored as
 * fractions of the last frame's size and turned into pixel values only when read. Each percentage
 * and rotation setter clamps and stores its value, then rebuilds a LimitingFormat under one lock,
 * and raises DimensionsChanged after leaving it. ReceiveFrame rescales the aperture by replacing
 * the frame size while the fractions stay as they are. Circle and Square keep pixel width equal to
 * height by feeding one side into the other's setter, which re-enters the same lock on the same
 * thread. Notifications can be held back between SupressEvents and UnsupressEvents.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using System;
using System.Windows;

namespace Fenreria.ResultEngine
{
	public class ManualAperture : SingletonRefObject, IManualAperture, IAperture, ISupportServerChange, ILimit, IReceiveFrames, IPersistent
	{
		private readonly ServerChangeCollection<IApertureChange> _callbacks = new ServerChangeCollection<IApertureChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.ResultsEngine\\ManualAperture.cs");

		/// <summary>
		/// Guards only the enabled flag and SetEnabledState, so toggling enablement never waits on
		/// geometry updates.
		/// </summary>
		private readonly object _enableLock = new object();

		/// <summary>
		/// Guards the shape, the geometry fields and _currentLimitingFormat; setters that cascade
		/// into one another take it again on the same thread, which Monitor allows.
		/// </summary>
		private readonly object _limitingFormatGate = new object();

		/// <summary>
		/// Center and size are fractions in 0..1 of the frame; by default the aperture is centered
		/// and a quarter of the frame wide and high.
		/// </summary>
		private double _centerXPercent = 0.5;

		private double _centerYPercent = 0.5;

		/// <summary>
		/// Rebuilt by UpdateLimitingFormat after a geometry change, and null until the first such
		/// rebuild.
		/// </summary>
		private LimitingFormat _currentLimitingFormat;

		private double _heightPercent = 1.0 / 4.0;

		private ApertureShape _shape = ApertureShape.Circle;

		private double _widthPercent = 1.0 / 4.0;

		private bool _isEnabled;

		private IFrame _lastFrame;

		/// <summary>
		/// Size of the last received frame, zero until ReceiveFrame runs; while zero, the pixel
		/// getters return 0 and the pixel setters drop their value.
		/// </summary>
		protected double _maxHeight;

		protected double _maxWidth;

		/// <summary>
		/// Radians, kept within -π/2..π/2 by the Rotation setter.
		/// </summary>
		private double _rotation;

		/// <summary>
		/// These flags are set when a notification is raised during suppression, so UnsupressEvents
		/// can replay it once.
		/// </summary>
		private bool _supressedDimensionsChanged;

		private bool _supressedEnabledChanged;

		private bool _supressedShapeChanged;

		protected bool _supressingEvents;

		public ApertureShape Shape
		{
			get
			{
				return _shape;
			}
			set
			{
				lock (_limitingFormatGate)
				{
					// Subclasses may remap the requested shape before it is compared and stored.
					ApertureShape apertureShape = CoerceShape(value);
					if (_shape == apertureShape)
					{
						return;
					}
					_shape = apertureShape;
					// Switching to Circle or Square on a non-square aperture copies the pixel
					// height into Width, and that nested setter rebuilds the format itself.
					// Example: on 640×480 with both fractions at 0.25, Width goes from 160 to 120,
					// so WidthPercent becomes 0.1875.
					if (NeedToSquareUpDimensions())
					{
						Width = Height;
					}
					else
					{
						UpdateLimitingFormat();
					}
				}
				// Notification happens after the lock is released, so callbacks that read the
				// aperture back do not run inside the gate.
				if (_supressingEvents)
				{
					_supressedShapeChanged = true;
				}
				else
				{
					_callbacks.CallAll(delegate(IApertureChange cb)
					{
						cb.ShapeChanged(this);
					});
				}
			}
		}

		public double CenterX
		{
			get
			{
				return _centerXPercent * _maxWidth;
			}
			set
			{
				// A pixel value is converted to a fraction of the frame width.
				if (_maxWidth > 0.0)
				{
					CenterXPercent = value / _maxWidth;
				}
			}
		}

		public double CenterY
		{
			get
			{
				return _centerYPercent * _maxHeight;
			}
			set
			{
				if (_maxHeight > 0.0)
				{
					CenterYPercent = value / _maxHeight;
				}
			}
		}

		public double Width
		{
			get
			{
				return _widthPercent * _maxWidth;
			}
			set
			{
				if (_maxWidth > 0.0)
				{
					WidthPercent = value / _maxWidth;
				}
			}
		}

		public double Height
		{
			get
			{
				return _heightPercent * _maxHeight;
			}
			set
			{
				if (_maxHeight > 0.0)
				{
					HeightPercent = value / _maxHeight;
				}
			}
		}

		public double CenterXPercent
		{
			get
			{
				return _centerXPercent;
			}
			set
			{
				lock (_limitingFormatGate)
				{
					// A tolerance of double.Epsilon makes this an exact-equality test, and it is
					// applied to the value before it is clamped.
					if (Math.Abs(_centerXPercent - value) < double.Epsilon)
					{
						return;
					}
					// Out-of-range input is clamped, e.g. 1.2 is stored as 1.0.
					_centerXPercent = CoercePercentage(value);
					UpdateLimitingFormat();
				}
				FireDimensionsChanged();
			}
		}

		public double CenterYPercent
		{
			get
			{
				return _centerYPercent;
			}
			set
			{
				lock (_limitingFormatGate)
				{
					if (Math.Abs(_centerYPercent - value) < double.Epsilon)
					{
						return;
					}
					_centerYPercent = CoercePercentage(value);
					UpdateLimitingFormat();
				}
				FireDimensionsChanged();
			}
		}

		public double WidthPercent
		{
			get
			{
				return _widthPercent;
			}
			set
			{
				lock (_limitingFormatGate)
				{
					if (Math.Abs(_widthPercent - value) < double.Epsilon)
					{
						return;
					}
					_widthPercent = CoercePercentage(value);
					// For Circle or Square the new pixel width is pushed into Height, so the
					// height fraction follows the frame's aspect ratio: WidthPercent 0.5 on
					// 640×480 gives Width 320 and HeightPercent 320/480 ≈ 0.667. The nested setter
					// raises its own DimensionsChanged in addition to this one.
					if (NeedToSquareUpDimensions())
					{
						Height = Width;
					}
					else
					{
						UpdateLimitingFormat();
					}
				}
				FireDimensionsChanged();
			}
		}

		public double HeightPercent
		{
			get
			{
				return _heightPercent;
			}
			set
			{
				lock (_limitingFormatGate)
				{
					if (Math.Abs(_heightPercent - value) < double.Epsilon)
					{
						return;
					}
					_heightPercent = CoercePercentage(value);
					// The reverse of the WidthPercent case: the height drives the width.
					if (NeedToSquareUpDimensions())
					{
						Width = Height;
					}
					else
					{
						UpdateLimitingFormat();
					}
				}
				FireDimensionsChanged();
			}
		}

		public double Rotation
		{
			get
			{
				return _rotation;
			}
			set
			{
				lock (_limitingFormatGate)
				{
					// NaN is mapped to 0 so it never reaches the stored angle or the limiting
					// format.
					if (double.IsNaN(value))
					{
						value = 0.0;
					}
					// This check runs before folding, so an angle that equals the current one
					// modulo π still passes it and raises DimensionsChanged.
					if (Math.Abs(_rotation - value) < double.Epsilon)
					{
						return;
					}
					// A rectangle or ellipse looks the same after a half-turn, so the angle is
					// folded into -π/2..π/2 in steps of π; for example, 2.0 becomes 2.0 − π ≈
					// −1.14.
					const double halfPi = Math.PI / 2.0;
					while (value > halfPi)
					{
						value -= Math.PI;
					}
					while (value < -halfPi)
					{
						value += Math.PI;
					}
					_rotation = value;
					UpdateLimitingFormat();
				}
				FireDimensionsChanged();
			}
		}

		public bool AddCallback(IServerChange callback)
		{
			return _callbacks.AddCallback(callback as IApertureChange);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _callbacks.RemoveCallback(callback as IApertureChange);
		}

		/// <summary>
		/// Sends all three notifications to one subscriber, even while events are suppressed, so it
		/// can sync to the current state.
		/// </summary>
		public void EventRefresh(IServerChange callback)
		{
			if (callback is IApertureChange apertureChange)
			{
				apertureChange.DimensionsChanged(this);
				apertureChange.ShapeChanged(this);
				apertureChange.IsEnabledChanged(this);
			}
		}

		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				lock (_enableLock)
				{
					// CoerceEnabled lets a subclass override the requested state.
					bool enabled = CoerceEnabled(value);
					if (enabled == _isEnabled)
					{
						return;
					}
					// SetEnabledState runs before _isEnabled changes, so an override still sees
					// the old value in the field.
					SetEnabledState(enabled);
					_isEnabled = enabled;
				}
				if (_supressingEvents)
				{
					_supressedEnabledChanged = true;
				}
				else
				{
					_callbacks.CallAll(delegate(IApertureChange cb)
					{
						cb.IsEnabledChanged(this);
					});
				}
			}
		}

		public void Reset()
		{
			Rotation = 0.0;
			// Rotation is always cleared, but the size resets only once a frame size is known.
			// With Circle or Square, HeightPercent is applied last and drives the width, so on
			// 640×480 the aperture ends up 160 pixels on each side.
			if (_lastFrame != null)
			{
				WidthPercent = 1.0 / 3.0;
				HeightPercent = 1.0 / 3.0;
			}
		}

		public virtual void ReceiveFrame(IFrame frame)
		{
			_lastFrame = frame;
			// An unchanged frame size returns here with no event, but the frame is still kept for
			// Reset.
			if (Math.Abs(_lastFrame.Height - _maxHeight) <= double.Epsilon && Math.Abs(_lastFrame.Width - _maxWidth) <= double.Epsilon)
			{
				return;
			}
			_maxHeight = _lastFrame.Height;
			_maxWidth = _lastFrame.Width;
			// The fractions survive the resize, but a Circle or Square is squared again because
			// the frame's aspect ratio may have changed.
			if (NeedToSquareUpDimensions())
			{
				Width = Height;
			}
			else
			{
				UpdateLimitingFormat();
			}
			FireDimensionsChanged();
		}

		public void SupressEvents()
		{
			// From here on, notifications are only flagged until UnsupressEvents runs.
			_supressingEvents = true;
		}

		public void UnsupressEvents(bool firePending)
		{
			_supressingEvents = false;
			// Each pending notification is replayed at most once, in the order enabled, shape,
			// dimensions; passing false discards them.
			if (firePending)
			{
				if (_supressedEnabledChanged)
				{
					_supressedEnabledChanged = false;
					_callbacks.CallAll(delegate(IApertureChange cb)
					{
						cb.IsEnabledChanged(this);
					});
				}
				if (_supressedShapeChanged)
				{
					_supressedShapeChanged = false;
					_callbacks.CallAll(delegate(IApertureChange cb)
					{
						cb.ShapeChanged(this);
					});
				}
				if (_supressedDimensionsChanged)
				{
					_supressedDimensionsChanged = false;
					_callbacks.CallAll(delegate(IApertureChange cb)
					{
						cb.DimensionsChanged(this);
					});
				}
			}
			else
			{
				_supressedEnabledChanged = false;
				_supressedShapeChanged = false;
				_supressedDimensionsChanged = false;
			}
		}

		public ILimitingFormat LimitingFormat
		{
			get
			{
				// A disabled aperture reports no format, even though one is still kept up to date.
				if (!IsEnabled)
				{
					return null;
				}
				return _currentLimitingFormat;
			}
		}

		public virtual void SetState(IPersistentStateDictionary nodes)
		{
			// Shape is restored before the sizes, so Circle/Square squaring applies to the loaded
			// fractions; each setter raises its own notifications unless events are suppressed.
			Shape = (ApertureShape)nodes[ApertureStateNames.Shape.ToString()];
			IsEnabled = (bool)nodes[ApertureStateNames.IsEnabled.ToString()];
			CenterXPercent = (double)nodes[ApertureStateNames.CenterXPercent.ToString()];
			CenterYPercent = (double)nodes[ApertureStateNames.CenterYPercent.ToString()];
			WidthPercent = (double)nodes[ApertureStateNames.WidthPercent.ToString()];
			HeightPercent = (double)nodes[ApertureStateNames.HeightPercent.ToString()];
			Rotation = (double)nodes[ApertureStateNames.Rotation.ToString()];
		}

		public virtual IPersistentStateDictionary GetState()
		{
			IPersistentStateDictionary persistentStateDictionary = new PersistentStateDictionary();
			// Fractions are saved rather than pixels, so the state can be restored onto a
			// different frame size.
			persistentStateDictionary[ApertureStateNames.Shape.ToString()] = _shape;
			persistentStateDictionary[ApertureStateNames.IsEnabled.ToString()] = _isEnabled;
			persistentStateDictionary[ApertureStateNames.CenterXPercent.ToString()] = _centerXPercent;
			persistentStateDictionary[ApertureStateNames.CenterYPercent.ToString()] = _centerYPercent;
			persistentStateDictionary[ApertureStateNames.WidthPercent.ToString()] = _widthPercent;
			persistentStateDictionary[ApertureStateNames.HeightPercent.ToString()] = _heightPercent;
			persistentStateDictionary[ApertureStateNames.Rotation.ToString()] = _rotation;
			return persistentStateDictionary;
		}

		public virtual void UpdateState(IPersistentStateDictionary nodes)
		{
		}

		protected virtual bool CoerceEnabled(bool enabled)
		{
			return enabled;
		}

		protected virtual ApertureShape CoerceShape(ApertureShape value)
		{
			return value;
		}

		/// <summary>
		/// Clamps to 0..1, e.g. -0.2 becomes 0 and 1.5 becomes 1.
		/// </summary>
		protected virtual double CoercePercentage(double value)
		{
			if (value < 0.0)
			{
				value = 0.0;
			}
			if (value > 1.0)
			{
				value = 1.0;
			}
			return value;
		}

		protected virtual void SetEnabledState(bool enabled)
		{
		}

		/// <summary>
		/// Builds the format in pixels from the current frame size, so it only reflects the
		/// aperture once a frame has arrived; any shape value not listed here leaves the previous
		/// format in place.
		/// </summary>
		protected void UpdateLimitingFormat()
		{
			lock (_limitingFormatGate)
			{
				switch (_shape)
				{
				case ApertureShape.Rectangle:
				case ApertureShape.Square:
					_currentLimitingFormat = new LimitingFormat(Width, Height, new Point(CenterX, CenterY), LimitingType.Inclusive, LimitingShape.RECTANGLE, _rotation);
					break;
				case ApertureShape.Circle:
				case ApertureShape.Ellipse:
					_currentLimitingFormat = new LimitingFormat(Width, Height, new Point(CenterX, CenterY), LimitingType.Inclusive, LimitingShape.ELLIPSE, _rotation);
					break;
				}
			}
		}

		private void FireDimensionsChanged()
		{
			if (_supressingEvents)
			{
				_supressedDimensionsChanged = true;
				return;
			}
			_callbacks.CallAll(delegate(IApertureChange cb)
			{
				cb.DimensionsChanged(this);
			});
		}

		/// <summary>
		/// Compares pixel sizes, not fractions, so a circle on a 640×480 frame has unequal
		/// percentages; before the first frame both sizes are 0 and no squaring happens.
		/// </summary>
		private bool NeedToSquareUpDimensions()
		{
			if ((_shape == ApertureShape.Circle || _shape == ApertureShape.Square) && Math.Abs(Width - Height) > double.Epsilon)
			{
				return true;
			}
			return false;
		}
	}
}
