/*
 * Enum keys naming the core logic trunk states and the bad pixel, gain and exposure-gain
 * substates, numbered from zero by default.
 */
namespace Fenreria.Source.Pyrocam.IV
{
	#region "Core Logic States"

	public enum PyrocamIVCoreLogicTrunkState
	{
		TRIGGER,
		EGB,
		BAD_PIXEL_CORRECTION,
		GAIN_CORRECTION,
		RAWDATASOURCE
	}

	public enum PyrocamIVBadPixelCorrectionState
	{
		BAD_PIX_CORRECTION_ON
	}

	public enum PyrocamIVGainCorrectionState
	{
		GAIN_CORRECTION_ON
	}

	public enum PyrocamIVEGBState
	{
		EXPOSURE,
		GAIN
	}

	#endregion
}
