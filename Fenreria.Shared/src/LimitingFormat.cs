using System;
using System.Windows;
using EvsaLix.Configuration;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared
{
	/// <summary>
	/// The region of a frame that a partition, aperture or cursor limits results to: its size along
	/// the major and minor axes, its centre in pixels, its rotation in radians, its shape and what
	/// it limits. A format does not change once made, save when a stored one is read back.
	/// </summary>
	public class LimitingFormat : ILimitingFormat
	{
		/// <summary>
		/// A rectangle that is not rotated, as a partition gives it.
		/// </summary>
		public LimitingFormat(double major, double minor, Point center)
			: this(major, minor, center, LimitingType.ShowAll, LimitingShape.RECTANGLE, 0)
		{
		}

		public LimitingFormat(double major, double minor, Point center, LimitingType type, LimitingShape shape, double rotation)
		{
			Major = major;
			Minor = minor;
			Center = center;
			Type = type;
			Shape = shape;
			Rotation = rotation;
		}

		/// <summary>
		/// A format as GetState stored it.
		/// </summary>
		public LimitingFormat(IPersistentStateDictionary nodes)
		{
			SetState(nodes);
		}

		public double Major { get; private set; }
		public double Minor { get; private set; }
		public Point Center { get; private set; }
		public double Rotation { get; private set; }
		public LimitingType Type { get; private set; }
		public LimitingShape Shape { get; private set; }

		/// <summary>
		/// The first pixel column and row of the region: a 500 wide region centred on 450 starts at 200.
		/// </summary>
		public int OffsetX => (int)Math.Floor(Center.X - Major / 2.0 + 0.5);
		public int OffsetY => (int)Math.Floor(Center.Y - Minor / 2.0 + 0.5);

		/// <summary>
		/// An unrotated region lies along the frame's rows and columns.
		/// </summary>
		public bool OnAxis => Rotation == 0.0;

		public void SetState(IPersistentStateDictionary nodes)
		{
			Major = Convert.ToDouble(nodes["MAJOR"]);
			Minor = Convert.ToDouble(nodes["MINOR"]);
			Center = new Point(Convert.ToDouble(nodes["CENTER_X"]), Convert.ToDouble(nodes["CENTER_Y"]));
			Rotation = Convert.ToDouble(nodes["ROTATION"]);
			Type = (LimitingType)Convert.ToInt32(nodes["TYPE"]);
			Shape = (LimitingShape)Convert.ToInt32(nodes["SHAPE"]);
		}

		public IPersistentStateDictionary GetState()
		{
			return new PersistentStateDictionary
			{
				["MAJOR"] = Major,
				["MINOR"] = Minor,
				["CENTER_X"] = Center.X,
				["CENTER_Y"] = Center.Y,
				["ROTATION"] = Rotation,
				["TYPE"] = (int)Type,
				["SHAPE"] = (int)Shape
			};
		}
	}
}
