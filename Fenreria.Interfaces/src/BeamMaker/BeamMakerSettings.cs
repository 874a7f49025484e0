/*
 * A serializable set of eight public double fields, filled together by one constructor and
 * compared field by field. Equals and ToString each read all eight. A new field therefore has to
 * be added to the constructor, Equals and ToString to stay consistent.
 */
using System;
using System.Globalization;

namespace Fenreria.Interfaces.BeamMaker
{
	[Serializable]
	public class BeamMakerSettings : IEquatable<BeamMakerSettings>
	{
		#region Properties
		public double BeamAngle;

		public double BeamToFrameScaleX;

		public double BeamToFrameScaleY;

		public double BeamIntensityScale;

		public double CenterX;
		 
		public double CenterY;
		 
		public double Power;

		public double Phase;
		#endregion
		#region Constructors
		/// <summary>
		/// Parameter order differs from field order: the scales come first, then intensity, then
		/// angle. So (2, 2, 1, 45, ...) gives scales 2, intensity 1 and angle 45.
		/// </summary>
		public BeamMakerSettings(double beamToFrameScaleX, double beamToFrameScaleY, double Intensity, double beamAngle, 
			double centerX, double centerY, double power, double phase)
		{
			BeamAngle = beamAngle;
			BeamToFrameScaleX = beamToFrameScaleX;
			BeamToFrameScaleY = beamToFrameScaleY;
			BeamIntensityScale = Intensity;
			CenterX = centerX;
			CenterY = centerY;
			Power = power;
			Phase = phase;

		}

		#endregion
		#region Operators

		public bool Equals(BeamMakerSettings other)
		{
			// Uses double ==, so 0.0 and -0.0 count as equal, and any NaN field makes Equals false
			// even against the same object.
			return other != null &&
				BeamAngle == other.BeamAngle &&
				BeamToFrameScaleX == other.BeamToFrameScaleX &&
				BeamToFrameScaleY == other.BeamToFrameScaleY &&
				BeamIntensityScale == other.BeamIntensityScale &&
				CenterX == other.CenterX &&
				CenterY == other.CenterY &&
				Power == other.Power &&
				Phase == other.Phase;
		}

		public override string ToString()
		{
			// Values are joined with no separator, in invariant culture. For example, angle 1.5
			// followed by scale 2 gives "1.52".
			return
				BeamAngle.ToString(CultureInfo.InvariantCulture) +
				BeamToFrameScaleX.ToString(CultureInfo.InvariantCulture) +
				BeamToFrameScaleY.ToString(CultureInfo.InvariantCulture) +
				BeamIntensityScale.ToString(CultureInfo.InvariantCulture) +
				CenterX.ToString(CultureInfo.InvariantCulture) +
				CenterY.ToString(CultureInfo.InvariantCulture) +
				Power.ToString(CultureInfo.InvariantCulture) +
				Phase.ToString(CultureInfo.InvariantCulture);
		}
		#endregion
	}
}
