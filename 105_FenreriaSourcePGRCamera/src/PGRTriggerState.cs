namespace Fenreria.Source.PGRCamera
{ 
	public enum PGRFrameRateState
	{
		FRAMERATE,
	}

	public enum PGREGBState
	{
		EXPOSURE, 
		GAIN, 
		BLACKLEVEL
	}

	public enum PGRCoreLogicTrunkState
	{
		RAWDATASOURCE,
		FRAMERATE,
		EGB,
		TRIGGER,
		POWERMETER_SELECT_CONNECT,
		PERSISTENT_UI
	}

	/// <summary>
	/// Names are used as persisted state keys through ToString; renaming one breaks saved settings.
	/// </summary>
	public enum PGRTriggerState
	{
		TRIGGERIN,
		TRIGGERINDELAY,
		TRIGGERINPOLARITY,
		FX_PRETRIGGER,
		FX_PHOTODIODEACCESSORY,
		TRIGGEROUT
	}; 
}
