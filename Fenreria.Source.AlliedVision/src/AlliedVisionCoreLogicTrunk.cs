using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Source.Pleora;
namespace Fenreria.Source.AlliedVision
{
	public class AlliedVisionCoreLogicTrunk : PleoraCoreLogicTrunk
	{
		public override object GetInterfaceX(string interfaceX)
		{

			// CAMERA_LIST_REFRESH is deliberately answered with null here, so the base class never
			// builds or returns that interface for this camera family.
			if (interfaceX == RawDataSourceInterfaces.CAMERA_LIST_REFRESH.ToString()) return null;

			//Delegate to PleoraCoreLogicTrunk if interface exists (Exit early)
			if (_interfaceDict.ContainsKey(interfaceX)) return base.GetInterfaceX(interfaceX);

			//Add interfaces (maybe)
			if (interfaceX == RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString() || interfaceX == RawDataSourceInterfaces.RAW_CAPTURE.ToString() || interfaceX == RawDataSourceInterfaces.LICENSING.ToString())
			{
				// One AlliedVisionRawDataSource instance is registered under both
				// RAW_CAPTURE and LICENSING, so both names resolve to
				// the same object.
				var rawDataSource = new AlliedVisionRawDataSource(this);
				AddInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString(), rawDataSource);
				AddInterfaceX(RawDataSourceInterfaces.LICENSING.ToString(), rawDataSource);
			}

			// The EGB constructor looks up RAW_DATA_SOURCE and MODEL_NUMBER through this
			// trunk, so those must already resolve when EGB is first requested.
			if (interfaceX == RawDataSourceInterfaces.EGB.ToString())
			{
				AddInterfaceX(interfaceX, new AlliedVisionEGB(this));
			}

			if (interfaceX == RawDataSourceInterfaces.BITSPERPIXEL.ToString())
			{
				AddInterfaceX(interfaceX, new AlliedVisionBitsPerPixel(this));
			}

			if (interfaceX == RawDataSourceInterfaces.TRIGGER.ToString())
			{
				AddInterfaceX(interfaceX, new AlliedVisionTrigger(this));
			}

			// The frame rate constructor also requests EGB, which creates EGB first if it is not
			// yet registered.
			if (interfaceX == RawDataSourceInterfaces.FRAMERATE.ToString())
			{
				AddInterfaceX(interfaceX, new AlliedVisionFrameRate(this));
			}

			if (interfaceX == RawDataSourceInterfaces.FACTORY_BAD_PIXEL_CORRECTION.ToString() ||
				interfaceX == RawDataSourceInterfaces.BAD_PIXEL_CORRECTION.ToString())
			{
				AddInterfaceX(interfaceX, new AlliedVisionBadPixelCorrection(this));
			}

			// Every branch above only registers an object; the base call does the actual lookup,
			// so an unmatched name falls through to whatever the base class provides.
			return base.GetInterfaceX(interfaceX);
		}

		// These methods are here to store the modes of the EGB and the
		// Bits Per Pixel interfaces and their subsequent update. If we
		// do not do this then the General Control will try to make a
		// change that's not within the capabilties of the currently 
		// connected camera.
		public override IPersistentStateDictionary GetState()
		{
			// Each entry is null when the interface is missing or not IPersistent, so a restored
			// dictionary can hold null values under these keys.
			var myState = base.GetState();
			myState.Add(AlliedVisionCoreLogicTrunkState.TRIGGER.ToString(), (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPersistent)?.GetState());
			myState.Add(AlliedVisionCoreLogicTrunkState.EGB.ToString(), (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent)?.GetState());
			myState.Add(AlliedVisionCoreLogicTrunkState.BITSPERPIXEL.ToString(), (GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as IPersistent)?.GetState());
			myState.Add(AlliedVisionCoreLogicTrunkState.FRAMERATE.ToString(), (GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPersistent)?.GetState());
			myState.Add(AlliedVisionCoreLogicTrunkState.RAW_DATA_SOURCE.ToString(), (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPersistent)?.GetState());
			return myState;
		}

		/// <summary>
		/// State is pushed in the same order GetState writes it. The restore reads each key by
		/// indexer without checking that it exists.
		/// </summary>
		public override void SetState(IPersistentStateDictionary state)
		{
			if (null == state) return;

			// The base state is restored before the per-interface entries below.
			base.SetState(state);

			(GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPersistent)?.SetState((IPersistentStateDictionary)state[AlliedVisionCoreLogicTrunkState.TRIGGER.ToString()]);
			(GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent)?.SetState((IPersistentStateDictionary)state[AlliedVisionCoreLogicTrunkState.EGB.ToString()]);
			(GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as IPersistent)?.SetState((IPersistentStateDictionary)state[AlliedVisionCoreLogicTrunkState.BITSPERPIXEL.ToString()]);
			(GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPersistent)?.SetState((IPersistentStateDictionary)state[AlliedVisionCoreLogicTrunkState.FRAMERATE.ToString()]);
			(GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPersistent)?.SetState((IPersistentStateDictionary)state[AlliedVisionCoreLogicTrunkState.RAW_DATA_SOURCE.ToString()]);
		}
	}
}
