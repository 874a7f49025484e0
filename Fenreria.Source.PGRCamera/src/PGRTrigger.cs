/*
 * Drives a camera's trigger input and trigger output, taking the camera API, the capture context
 * handle, frame rate, exposure and a privilege helper from a shared core logic trunk. Whether the
 * camera is FX, fixed at construction, picks one of two paths for every setter. On the FX path the
 * trigger options are packed into a setup word that is clocked out bit by bit over two GPIO pins
 * and read back. On the other path the class uses the trigger, strobe and absolute trigger-delay
 * calls of the API. Each setter notifies the registered ITriggerChange callbacks after the
 * hardware calls. GetState and SetState save and restore the settings, and SetPrivilege publishes
 * per-application authorization flags back into the trunk.
 */
using System;
using System.Collections.Generic;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.RawDataSource.Config;

using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.Privilege;

namespace Fenreria.Source.PGRCamera
{
	public class PGRTrigger : SingletonRefObject, IPGRTrigger, ITrigger, ISupportServerChange, IPersistent, IPrivilege
	{
		#region Private Members

		private readonly ICoreLogicTrunk _pgrCoreLogicTrunk;
		private readonly IPGRAPI _pgrCamAPI;

		/// <summary>
		/// Holds one thousandth of the millisecond value that TriggerInDelay reports, in the
		/// device's absolute units, as do the min and max fields below, which
		/// GetTriggerInDelayRange overwrites from the device.
		/// </summary>
		private float _triggerInDelay;
		private float _triggerInDelayMin;
		private float _triggerInDelayMax;
		private TriggerPolarity _triggerInPolarity;
		private int _triggerInPolarityIndex;
		bool _preTrigger;
		/// <summary>
		/// Last setup word actually sent. It starts at 0, and SendTriggerSetupWord compares each
		/// new word against it to decide whether to transmit.
		/// </summary>
		int _triggerSetupWord;

		private bool _triggerOut;

		private readonly ServerChangeCollection<ITriggerChange> _callbackImp;

		#endregion

		#region Ctors

		public PGRTrigger(ICoreLogicTrunk trunk)
		{
			Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
			_pgrCoreLogicTrunk = trunk;
			_pgrCamAPI = _pgrCoreLogicTrunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGRAPI;
			var rawDataSource = (_pgrCoreLogicTrunk.GetInterfaceX(Fenreria.Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as Fenreria.Interfaces.PGRCamera.IPGRRawDataSource);
			IsFX = rawDataSource.IsFX;
			// Builds the privilege tables with no user overrides and publishes the authorization
			// flags. It needs _pgrCoreLogicTrunk to be assigned already.
			SetPrivilege(new PrivilegeDictionary());
			_callbackImp = new ServerChangeCollection<ITriggerChange>();

		}

		#endregion

		#region Private Properties

		private IntPtr FlyCaptureContext
		{
			get
			{
				// Fetched from the trunk and unboxed on every access rather than cached.
				return (IntPtr)_pgrCoreLogicTrunk.GetInterfaceX(PGRInterfaces.FLYCAPTURE_CONTEXT.ToString());
			}
		}

		/// <summary>
		/// Bits 0-9 hold the delay, 0x400 is negative polarity, 0x800 is pre-trigger, 0x1000 is the
		/// photodiode accessory, 0x2000 marks the delay as counted in 10 ms steps, and 0x10000 is
		/// trigger out.
		/// </summary>
		private int BuildTriggerSetupWord()
		{
			bool bigDelay = false;
			IFrameRate iFrameRate = _pgrCoreLogicTrunk.GetInterfaceX(Fenreria.Interfaces.RawDataSource.RawDataSourceInterfaces.FRAMERATE.ToString()) as IFrameRate;
			IEGB iEGB = _pgrCoreLogicTrunk.GetInterfaceX(Fenreria.Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString()) as IEGB;
			// FramePeriod in ms rounded up, plus exposure with 20 percent safety factor
			int triggerDelay = (int)Math.Ceiling(1000.0/iFrameRate.FrameRate + iEGB.Exposure*1.2);
			// 0x3FF (1023) is the largest value the 10-bit field holds. At 1 fps with 100
			// exposure, the delay is 1000 + 120 = 1120, which becomes (1120+9)/10 = 112 with the
			// 10 ms flag set. At 30 fps with 10 exposure, the delay is ceil(33.3 + 12) = 46 and
			// stays in 1 ms steps.
			if(triggerDelay > 0x3FF)
			{
				// must use 1/10 delay format 
				triggerDelay = (triggerDelay+9)/10;
				if(triggerDelay > 0x3FF)
				{
					triggerDelay = 0x3FF;	// set to max if still too big
				}
				bigDelay = true;
			}
			int triggerWord = triggerDelay;

			if (_triggerInPolarity == TriggerPolarity.Negative)
			{
				// prepare polarity setting to trigger setup word
				triggerWord |= 0x400;
			}
			if(_preTrigger)
			{
				// prepare pretrigger to trigger setup word
				triggerWord |= 0x800;
			}
			if(PhotodiodeAccessory)
			{
				// prepare photodiode to trigger setup word
				triggerWord |= 0x1000;
			}
			if(bigDelay)
			{
				triggerWord |= 0x2000;
			}
			if(_triggerOut)
			{
				triggerWord |= 0x10000;
			}
			return triggerWord;
		}

		/// <summary>
		/// Put a value on a camera pin.
		/// </summary>
		private void PutIO(uint pin, uint value)
		{
			// Data_Out_Reg GPIO_XTRA
			const uint GPIO_XTRA =  0x00001120;
			// Data_Out_Reg GPIO_PIN_CTRL
			const uint GPIO_PIN_CTRL = 0x00001130;

			uint gpioReg;
			// Pin 1 and pin 2 map to the two GPIO registers, and any other pin is ignored without
			// error.
			switch (pin)
			{
			case 1: 
				gpioReg = GPIO_XTRA;
				break;
			case 2: 
				gpioReg = GPIO_PIN_CTRL;
				break;
			default:
				return;
			}
			// Any nonzero value is written as 1, so callers can pass a masked bit such as 0x800
			// directly.
			_pgrCamAPI.FlycaptureSetCameraRegister(FlyCaptureContext, gpioReg, PGRDef.GPIO_OUTPUT + ((uint)(value == 0? 0:1)));
		}

		/// <summary>
		/// Read a value from a camera pin and return as an unsigned int.
		/// </summary>
		private int GetIO(uint pin)
		{

			// Data_Out_Reg GPIO_XTRA
			const uint GPIO_XTRA =  0x00001120;
			// Data_Out_Reg GPIO_PIN_CTRL
			const uint GPIO_PIN_CTRL = 0x00001130;

			uint gpioReg;
			switch (pin)
			{
			case 1: 
				gpioReg = GPIO_XTRA;
				break;
			case 2: 
				gpioReg = GPIO_PIN_CTRL;
				break;
			default:
				// An unknown pin reads as 0 without touching the camera.
				return 0;
			}
			// Set the MSB (bit 31) of the GPIO register
			_pgrCamAPI.FlycaptureSetCameraRegister(FlyCaptureContext, gpioReg, PGRDef.GPIO_INPUT );

			// Read the camera pin and return as an unsigned int
			uint result;
			_pgrCamAPI.FlycaptureGetCameraRegister(FlyCaptureContext, gpioReg, out result);
			// Only bit 0 of the register is the pin level.
			return (int)result & 0x01;
		}

		// use sent trigger setup word to set GPIO's of the FlyCapture/FireWire camera
		void SendTriggerSetupWord(int triggerSetupWord)
		{
			// scale delay word to ms
			int oldDelay = _triggerSetupWord & 0x3FF;
			if(0 != (_triggerSetupWord & 0x2000))
			{
				oldDelay *=  10;
			}
			int newDelay = triggerSetupWord & 0x3FF;
			if(0 != (triggerSetupWord & 0x2000))
			{
				newDelay *=  10;
			}
			// The delay test works on the ratio of new to old. With an old delay of 30 ms, a new
			// delay of 41 resends (123 > 120), but 40 does not (120 is not > 120). Because the
			// word starts at 0, the first nonzero delay always sends.
			bool sendTrigger = (3 * newDelay > 4 * oldDelay || 3 * oldDelay > 4 * newDelay);
			// The word is resent when the delay changes by more than a third, or when bits 9-16
			// (the option flags, the 10 ms flag and the top delay bit) change.
			int mask = 0x1FE00;
			sendTrigger = sendTrigger || (triggerSetupWord & mask) != (_triggerSetupWord & mask);
			if(sendTrigger)
			{
				// Stored before transmission, because the bit loops and the read-back comparison
				// below read _triggerSetupWord, not the parameter.
				_triggerSetupWord = triggerSetupWord;
				// do this twice, needed for triggerout
				for(int twice = 0; twice < 2; twice++)
				{
					// Pin 2 acts as the clock and pin 1 as data. Both are pulled low before each
					// frame.
					PutIO(2, 0);	// clock low
					PutIO(1, 0);	// data low

					// Always 0, so every frame starts with three zero bits ahead of the 20-bit
					// word.
					int triggerDelay = 0;

					// Each bit sets data while the clock is low and then raises the clock, taking
					// 20 ms in sleeps. One pass of 3 + 20 + 20 bits takes about 860 ms, and the
					// two passes block the caller for about 1.7 s.
					for(int i=0; i<3; i++)
					{
						PutIO(2, 0);
						uint bitMask = (uint)triggerDelay & (uint)(1 << i);
						PutIO(1, bitMask);
						System.Threading.Thread.Sleep(10);
						PutIO(2, 1);	// edge
						System.Threading.Thread.Sleep(10);
					}
					// Sent least significant bit first. Bit 16 is the highest flag built, so bits
					// 17-19 go out as 0.
					for(int i=0; i<20; i++)
					{
						PutIO(2, 0);
						uint bitMask = (uint)_triggerSetupWord & (uint)(1 << i);
						PutIO(1, bitMask);
						System.Threading.Thread.Sleep(10);
						PutIO(2, 1);	// edge
						System.Threading.Thread.Sleep(10);
					}
					// Its return value is discarded. The call writes GPIO_INPUT to the data pin's
					// register so that the pin can be read back.
					GetIO(1);	// toggle reverse direction
					// read it back
					int readBack = 0;
					// The camera's echo is clocked in least significant bit first with the same 20
					// ms timing.
					for(int i=0; i<20; i++)
					{
						PutIO(2, 0);
						int readBit = GetIO(1);
						readBack |= readBit << i;
						System.Threading.Thread.Sleep(10);
						PutIO(2, 1);	// edge
						System.Threading.Thread.Sleep(10);
					}
					if(readBack != _triggerSetupWord)
					{	// retry
						SendTriggerSetupWord(triggerSetupWord);
					}
				}
			}
		}

		#endregion

		#region IPGRTrigger Members

		public bool TriggerIn
		{
			get
			{
				return _triggerIn;
			}
			set
			{
				// The previous state is captured so that the FX setup word is built and sent only
				// on an off-to-on change.
				bool wasTrigger = _triggerIn;
				_triggerIn = value;
				if (IsFX)
				{
					// The FX path always passes polarity index 0, because FX polarity travels in
					// bit 0x400 of the setup word.
					_pgrCamAPI.FlycaptureSetTrigger(FlyCaptureContext, TriggerIn, 0, (int)TriggerMode.TriggerMode0, (int)TriggerSource.TriggerSource0, (int)TriggerParameter.TriggerParameter0);
					if (_triggerIn)
					{
						// reset trigger delay
						TriggerInDelay = 0;
						// The line above clamps the delay to the device minimum and raises its own
						// TriggerInChanged, ahead of the one at the end of this setter.
						if (!wasTrigger)
						{
							// configure trigger
							int triggerSetupWord = BuildTriggerSetupWord();
							SendTriggerSetupWord(triggerSetupWord); 
						}
					}
				}
				else
				{
					// Negative polarity maps to index 1 and anything else to 0.
					_triggerInPolarityIndex = _triggerInPolarity == TriggerPolarity.Negative ? 1 : 0;
					_pgrCamAPI.FlycaptureSetTrigger(FlyCaptureContext, TriggerIn,
						_triggerInPolarityIndex, (int)TriggerMode.TriggerMode0, (int)TriggerSource.TriggerSource0, (int)TriggerParameter.TriggerParameter0);
					// Writing the getter's own millisecond value back clamps it to the current
					// range and refreshes it from the device.
					if (TriggerIn)
					{
						// reapply current trigger delay
						TriggerInDelay = _triggerInDelay * 1000;
					}
				}
				_callbackImp.CallAll(cb => cb.TriggerInChanged(this));
			}
		}

		public double TriggerInDelay
		{
			get
			{ return _triggerInDelay * 1000; }
			set
			{
				// Converts milliseconds to device units, so 5 ms becomes 0.005.
				float theValue = (float)(value / 1000);
				// The range is re-read from the device on every set, and the clamping below uses
				// it.
				GetTriggerInDelayRange();
				// range check
				if (theValue < _triggerInDelayMin)
				{
					theValue = _triggerInDelayMin;
				}
				if (theValue > _triggerInDelayMax)
				{
					theValue = _triggerInDelayMax;
				}
				_triggerInDelay = theValue;
				// A value at the minimum, including a request clamped up to it, is written with
				// the second flag false. Every other value is written with that flag true.
				if (_triggerInDelay == _triggerInDelayMin)
				{
					_pgrCamAPI.FlycaptureSetCameraAbsPropertyEx(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_TRIGGER_DELAY,
						false, false, false, _triggerInDelayMin);
				}
				else
				{
					_pgrCamAPI.FlycaptureSetCameraAbsPropertyEx(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_TRIGGER_DELAY,
						false, true, false, _triggerInDelay);
				}

				// bring to current device value
				_pgrCamAPI.FlycaptureGetCameraAbsProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_TRIGGER_DELAY, out theValue);
				// The stored value becomes whatever the device reports back, not the requested
				// value.
				_triggerInDelay = theValue;
				_callbackImp.CallAll(cb => cb.TriggerInChanged(this));
			}
		}

		public void GetTriggerInDelayRange()
		{
			bool autoMin;
			IntPtr presetOffsetMin, presetPerUnitMin;

			_pgrCamAPI.FlycaptureGetCameraAbsPropertyRange(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_TRIGGER_DELAY,
				out autoMin, out _triggerInDelayMin, out _triggerInDelayMax, out presetOffsetMin, out presetPerUnitMin);
		}

		/// <summary>
		/// Reports the device range scaled to the same millisecond units as TriggerInDelay.
		/// </summary>
		public void GetTriggerInDelayRange(out double min, out double max, out string units)
		{
			GetTriggerInDelayRange();
			min = _triggerInDelayMin * 1000;
			max = _triggerInDelayMax * 1000;
			units = "ms";
		}

		public TriggerPolarity TriggerInPolarity
		{
			get
			{
				return _triggerInPolarity;
			}
			set
			{
				// The polarity is stored even when the trigger is off, and the next TriggerIn set
				// applies it.
				_triggerInPolarity = value;
				if (TriggerIn)
				{
					if (IsFX)
					{
						int triggerSetupWord = BuildTriggerSetupWord();
						SendTriggerSetupWord(triggerSetupWord);
					}
					else
					{
						// The trigger is disabled with the old index before being re-enabled with
						// the new one.
						_pgrCamAPI.FlycaptureSetTrigger(FlyCaptureContext, false, _triggerInPolarityIndex, (int)TriggerMode.TriggerMode0, (int)TriggerSource.TriggerSource0, (int)TriggerParameter.TriggerParameter0);
						_triggerInPolarityIndex = _triggerInPolarity == TriggerPolarity.Negative ? 1 : 0;

						_pgrCamAPI.FlycaptureSetTrigger(FlyCaptureContext, TriggerIn,
							_triggerInPolarityIndex, (int)TriggerMode.TriggerMode0, (int)TriggerSource.TriggerSource0, (int)TriggerParameter.TriggerParameter0);
					}
				}
				_callbackImp.CallAll(cb => cb.TriggerInChanged(this));
			}
		}

		public bool SupportsTriggerOut
		{
			get
			{
				return !IsFX; //strobe pulse trigger out not supported on FireWire Flea.
			}
		}

		public bool TriggerOut
		{
			get
			{
				return _triggerOut;
			}
			set
			{
				_triggerOut = value;
				if (IsFX)
				{
					if (_triggerOut)
					{
						// Enabling trigger out on FX writes two raw registers and disabling writes
						// one. Either way the setup word is then rebuilt, carrying bit 0x10000.
						_pgrCamAPI.FlycaptureSetCameraRegister(FlyCaptureContext, 0x1114, 0x000001EC);
						_pgrCamAPI.FlycaptureSetCameraRegister(FlyCaptureContext, 0x1110, 0x80030000);
					}
					else
					{
						_pgrCamAPI.FlycaptureSetCameraRegister(FlyCaptureContext, 0x1110, 0x80020000);
					}
					// FX required full setup
					int triggerSetupWord = BuildTriggerSetupWord();
					SendTriggerSetupWord(triggerSetupWord);
				}
				else
				{
					// The non-FX path drives strobe 0 with fixed arguments, and only the on/off
					// state varies.
					_pgrCamAPI.FlycaptureSetStrobe(FlyCaptureContext, 0, _triggerOut, true, 0, 10);
				}
				// Raises TriggerOutChanged rather than TriggerInChanged.
				_callbackImp.CallAll(cb => cb.TriggerOutChanged(this));
			}
		}

		/// <summary>
		/// Always 0, and the setter discards its input.
		/// </summary>
		public double TriggerOutDelay
		{
			get
			{ return 0.0; }
			set
			{
			}
		}

		/// <summary>
		/// Trigger out delay is not supported; returns an empty range.
		/// </summary>
		public void GetTriggerOutDelayRange(out double min, out double max, out string units)
		{
			min = 0.0;
			max = 0.0;
			units = "??";
		}

		/// <summary>
		/// Assigned once in the constructor.
		/// </summary>
		public bool IsFX
		{
			get;
		}

		/// <summary>
		/// Gets or sets the pre-trigger option of the trigger setup.
		/// </summary>
		public bool PreTrigger
		{
			get
			{
				return _preTrigger;
			}
			set
			{
				_preTrigger = value;
				// When the trigger is off or the camera is not FX, the value is only stored; the
				// next setup word built picks it up.
				if (TriggerIn && IsFX)
				{
					int triggerSetupWord = BuildTriggerSetupWord();
					SendTriggerSetupWord(triggerSetupWord);
				}
				_callbackImp.CallAll(cb => cb.TriggerInChanged(this));
			}
		}

		/// <summary>
		/// Gets or sets the photodiode accessory option of the trigger setup.
		/// </summary>
		public bool PhotodiodeAccessory
		{
			get
			{
				return _photoDiode;
			}
			set
			{
				_photoDiode = value;
				// When the trigger is off or the camera is not FX, the value is only stored; the
				// next setup word built picks it up.
				if (TriggerIn && IsFX)
				{
					int triggerSetupWord = BuildTriggerSetupWord();
					SendTriggerSetupWord(triggerSetupWord);
				}
				_callbackImp.CallAll(cb => cb.TriggerInChanged(this));
			}
		}


		#endregion // IPGRTrigger Members

		#region ISupportServerChange Members

		/// <summary>
		/// Registration and removal are serialized by locking the collection. The setters call
		/// CallAll without taking this lock.
		/// </summary>
		public bool AddCallback(IServerChange callback)
		{
			lock (this._callbackImp)
			{
				return this._callbackImp.AddCallback(callback as ITriggerChange);
			}
		}

		public bool RemoveCallback(IServerChange callback)
		{
			lock (this._callbackImp)
			{
				return this._callbackImp.RemoveCallback(callback as ITriggerChange);
			}
		}

		/// <summary>
		/// Pushes both notifications to a single router so that it can sync to the current state. A
		/// router that is not an ITriggerChange is ignored.
		/// </summary>
		public void EventRefresh(IServerChange yourRouter)
		{
			ITriggerChange cb = yourRouter as ITriggerChange;
			if (cb != null)
			{
				cb.TriggerInChanged(this);
				cb.TriggerOutChanged(this);
			}
		}

		#endregion

		#region IPersistent Interface

		bool _triggerIn;
		bool _photoDiode;
		/// <summary>
		/// The value types match what SetState reads back: trigger in, trigger out and polarity are
		/// strings, the delay is a double in milliseconds, and pre-trigger and photodiode are raw
		/// booleans.
		/// </summary>
		public IPersistentStateDictionary GetState()
		{
			PersistentStateDictionary loadDictionary = new PersistentStateDictionary();
			loadDictionary[PGRTriggerState.TRIGGERIN.ToString()] = TriggerIn.ToString();
			loadDictionary[PGRTriggerState.TRIGGERINDELAY.ToString()] = TriggerInDelay;
			loadDictionary[PGRTriggerState.TRIGGERINPOLARITY.ToString()] = _triggerInPolarity.ToString();

			loadDictionary[PGRTriggerState.FX_PRETRIGGER.ToString()] =_preTrigger;
			loadDictionary[PGRTriggerState.FX_PHOTODIODEACCESSORY.ToString()] = PhotodiodeAccessory;

			loadDictionary[PGRTriggerState.TRIGGEROUT.ToString()] = _triggerOut.ToString();
			return loadDictionary;
		}

		public void SetState(IPersistentStateDictionary nodes)
		{
			bool savedTriggerIn = false;
			try
			{
				// A missing or non-string entry gives null, bool.Parse throws, and the flag stays
				// false.
				savedTriggerIn = bool.Parse(nodes[PGRTriggerState.TRIGGERIN.ToString()] as string);
			}
			catch
			{
			}
			bool savedTriggerOut = false;
			try
			{
				savedTriggerOut = bool.Parse(nodes[PGRTriggerState.TRIGGEROUT.ToString()] as string);
			}
			catch
			{
			}
			// Trigger in and trigger out are restored as mutually exclusive, with trigger in
			// winning. The one being switched off is set first. A saved state with both true
			// restores only trigger in.
			if (savedTriggerIn)
			{
				TriggerOut = false;
				TriggerIn = true;
			}
			else if (savedTriggerOut)
			{
				TriggerIn = false;
				TriggerOut = true;
			}
			else
			{
				TriggerIn = false;
				TriggerOut = false;
			}


			try
			{
				TriggerInDelay = Convert.ToDouble(nodes[PGRTriggerState.TRIGGERINDELAY.ToString()]);
			}
			catch
			{
				//default to what it is now
			}

			try
			{
				string triggerInPolarity = nodes[PGRTriggerState.TRIGGERINPOLARITY.ToString()] as string;
				// The parse ignores case.
				TriggerInPolarity = (TriggerPolarity)Enum.Parse(typeof(TriggerPolarity), triggerInPolarity, true);
			}
			catch
			{
				//default to what it is now
			}

			try
			{
				PreTrigger = bool.Parse(nodes[ PGRTriggerState.FX_PRETRIGGER.ToString()].ToString());
			}
			catch
			{
				//default to what it is now
			}

			try
			{
				PhotodiodeAccessory = bool.Parse(nodes[PGRTriggerState.FX_PHOTODIODEACCESSORY.ToString()].ToString());
			}
			catch
			{
				//default to what it is now
			}
		}

		#endregion IPersistent Interface

		#region IPrivilege Interface

		/// <summary>
		/// Returns the live user-override dictionary, not a copy.
		/// </summary>
		public IPrivilegeDictionary GetPrivilege()
		{
			MakeUserPrivilege();
			return _userPrivilege;
		}

		IPrivilegeDictionary _userPrivilege;
		IPrivilegeDictionary _appPrivilege;

		/// <summary>
		/// Built once. It lists four privilege names, each mapping an application type to its
		/// default permission.
		/// </summary>
		void MakeAppPrivilege()
		{
			if (null != _appPrivilege)
			{
				return;
			}
			_appPrivilege = new PrivilegeDictionary()
			{
				{
					PGRPrivileges.TRIGGER_RIBBONBAR_PRIVILEGE.ToString(), new PrivilegeDictionary()
					{
						{ ApplicationTypes.SDK.ToString(), false},
						{ ApplicationTypes.SpotROI.ToString(), true },
						{ ApplicationTypes.Fenreria.ToString(), true }
					}
				},
				{
					( PGRTriggerPrivileges.TRIGGERIN_PRIVILEGE).ToString(), new PrivilegeDictionary()
					{
						{ ApplicationTypes.SDK.ToString(), true },
						{ ApplicationTypes.SpotROI.ToString(), true },
						{ ApplicationTypes.Fenreria.ToString(), true }
					}
				},
				{
					( PGRTriggerPrivileges.TRIGGERINDELAY).ToString(), new PrivilegeDictionary()
					{
						{ ApplicationTypes.SDK.ToString(), true },
						{ ApplicationTypes.SpotROI.ToString(), true },
						{ ApplicationTypes.Fenreria.ToString(), true }
					}
				},
				{
					( PGRTriggerPrivileges.TRIGGERINPOLARITY).ToString(), new PrivilegeDictionary()
					{
						{ ApplicationTypes.SDK.ToString(), false },
						{ ApplicationTypes.SpotROI.ToString(), true },
						{ ApplicationTypes.Fenreria.ToString(), true }
					}
				},
			};
		}

		/// <summary>
		/// Creates one empty override dictionary per application privilege name, once.
		/// </summary>
		void MakeUserPrivilege()
		{
			MakeAppPrivilege();
			if (null != _userPrivilege)
			{
				return;
			}

			_userPrivilege = new PrivilegeDictionary();
			foreach (string key in _appPrivilege.Keys)
			{
				_userPrivilege[key] = new PrivilegeDictionary();
			}
		}

		/// <summary>
		/// Only keys present in the application table are copied from the input, so unknown keys
		/// are ignored. A null input keeps the current overrides but still republishes.
		/// </summary>
		public void SetPrivilege(IPrivilegeDictionary privilege)
		{
			MakeUserPrivilege();
			if (null != privilege)
			{
				foreach (string key in _appPrivilege.Keys)
				{
					if (privilege.ContainsKey(key))
					{
						try
						{
							_userPrivilege.Remove(key);
						}
						catch { }
						_userPrivilege[key] = privilege[key];
					}
				}
			}

			IPrivilegeHelper prHelper = _pgrCoreLogicTrunk.GetInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString()) as IPrivilegeHelper;
			if (null == prHelper)
			{
				// Without a helper the overrides are stored but no flags are published.
				return;
			}

			foreach (string name in _appPrivilege.Keys)
			{
				bool enabled = prHelper.IsAuthorized(ApplicationTypes.SDK, _appPrivilege[name] as IPrivilegeDictionary, _userPrivilege[name] as IPrivilegeDictionary);
				// The enum renders by name, so a published key reads, for example,
				// SDK_TRIGGER_RIBBONBAR_PRIVILEGE. Each of the three application types gets one
				// entry per privilege name.
				_pgrCoreLogicTrunk.AddInterfaceX(ApplicationTypes.SDK + "_" + name, enabled);
				enabled = prHelper.IsAuthorized(ApplicationTypes.SpotROI, _appPrivilege[name] as IPrivilegeDictionary, _userPrivilege[name] as IPrivilegeDictionary);
				_pgrCoreLogicTrunk.AddInterfaceX(ApplicationTypes.SpotROI + "_" + name, enabled);
				enabled = prHelper.IsAuthorized(ApplicationTypes.Fenreria, _appPrivilege[name] as IPrivilegeDictionary, _userPrivilege[name] as IPrivilegeDictionary);
				_pgrCoreLogicTrunk.AddInterfaceX(ApplicationTypes.Fenreria + "_" + name, enabled);
			}
		}

		/// <summary>
		/// Both overloads throw. Within this class, authorization results reach callers only
		/// through the trunk entries written by SetPrivilege.
		/// </summary>
		public bool GetEnabled(ApplicationTypes applicationType, string panel)
		{
			throw new NotSupportedException();
		}

		public bool GetEnabled(string panel)
		{
			throw new NotSupportedException();
		}

		#endregion IPrivilege Interface
	}
}
