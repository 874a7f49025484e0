/*
 * Declares a persistable on/off switch for blooming correction tied to an integer wavelength with
 * min/max limits; the enum names its two state entries.
 */
using EvsaLix.Configuration;

using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
	public enum BloomingCorrectionEnablerStateNames
	{
		WAVELENGTH
		, ENABLED
	}

	public interface IBloomingCorrectionEnabler : IPersistent, ISupportServerChange
	{
		( int min, int max ) WavelengthLimits
		{
			get;
			set;
		}

		int WaveLength
		{
			get;
			set;
		}

		bool CorrectionIsAvailable
		{
			get;
		}

		bool Enabled
		{
			get;
			set;
		}
	}
}
