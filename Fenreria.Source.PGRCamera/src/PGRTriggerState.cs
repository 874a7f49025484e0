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

	/// <summary>
	/// The trigger mode, source and parameter that the trigger hands FlycaptureSetTrigger: the
	/// camera's first of each (mode 0, the standard external trigger, on its first input).
	/// </summary>
	public enum TriggerMode
	{
		TriggerMode0,
	}

	public enum TriggerSource
	{
		TriggerSource0,
	}

	public enum TriggerParameter
	{
		TriggerParameter0,
	}
}
