/*
 * Declares the enums that name state keys and processing modes for the data source, two default
 * limits, and a plain memory-figures struct.
 */
using System;
using System.Runtime.InteropServices;
using Fenreria.Interfaces;

namespace Fenreria.DataSource
{
	public enum SourceSelectConnectState
	{
		SUBSCRIPTION_RATE,
		SELECTED_DATA_SOURCE,
		DATA_SOURCE
	}

	public enum ProcessorState
	{
		SUMMING_COUNT,
		AVERAGING_COUNT,
		BAD_PIXEL_CORRECT,
		CONVOLUTION,
		INVERT,
		CLIPPING,
		OFFSET_ANGLE,
		OFFSET_AXIS
	}

	public enum ProcessingAlgorithm
	{
		None = 0,		//!< No processing
		Other = 1,		//!< An other than none or Ultracal
		Ultracal = 2,   //!< Ultracal used
		ReferenceSubtract = 3,
		UltracalReferenceSubtract = 4,
		SummingAverage = 5,
	}

	public enum CaptureState
	{
		FRAME_PRIORITY,
		NUM_FRAMES
	}

	public enum VideoTriggerState
	{
		VIDEOTRIGGERLEVEL
	}

	public enum SmearPostProcessorState
	{
		SMEAR_CORRECTION_ENABLED,
		SMEAR_CORRECTION_DIRECTION
	}

	public enum AutoXState
	{
		ON,
		ENABLED
	}

	public static class CCCProviderDefaults
	{
		public const Int32 MAX_CONSUMERS = 32;
		public const Int32 BUFFER_COUNT = 10;
	}

	/// <summary>
	/// Sequential layout keeps these eight unsigned 32-bit fields in declared order, so the struct
	/// can be marshalled field by field to unmanaged code.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	[Serializable]
	public struct MemoryStatus
	{
		public UInt32 dwLength;
		public UInt32 dwMemoryLoad;
		public UInt32 dwTotalPhys;
		public UInt32 dwAvailPhys;
		public UInt32 dwTotalPageFile;
		public UInt32 dwAvailPageFile;
		public UInt32 dwTotalVirtual;
		public UInt32 dwAvailVirtual;
	}
}
