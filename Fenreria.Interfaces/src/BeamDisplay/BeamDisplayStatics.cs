/*
 * Holds a plain integer min/max pair used for palette values, and a static converter from
 * ECenterTracking to CrosshairTracking.
 */
using System;
using System.Windows;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Interfaces.BeamDisplay
{
	public struct Range
	{
		public Range(int min, int max)
		{
			Min = min;
			Max = max;
		}

		public int Min;
		public int Max;
	}

	public class BeamDisplayDeprecated
	{
		public static CrosshairTracking ECenterTrackingToCrosshairTracking(ECenterTracking eCenterTracking)
		{
			switch (eCenterTracking)
			{
				case ECenterTracking.DISABLED:
					return CrosshairTracking.Disabled;
				case ECenterTracking.MANUAL:
					return CrosshairTracking.Manual;
				case ECenterTracking.PEAK:
					return CrosshairTracking.Peak;
				case ECenterTracking.CENTROID:
					return CrosshairTracking.Centroid;
			}
			// Reached only for a value outside the four named members, such as (ECenterTracking)7,
			// which falls back to Disabled.
			return CrosshairTracking.Disabled;
		}
	}
}
