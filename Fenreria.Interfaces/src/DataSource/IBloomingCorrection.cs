/*
 * Persistent blooming correction settings with server change notification: a wavelength with a
 * min/max tuple of limits, an availability flag and an enable switch.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
	public interface IBloomingCorrection : IPersistent, ISupportServerChange
	{
		(int min,int max) WavelengthLimits { get; set; }

		int Wavelength { get; set; }
		bool CorrectionIsAvailable { get; }
		bool Enabled { get; set; }
	}
}
