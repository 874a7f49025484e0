/*
 * Holds a per-pixel software gain-correction table and keeps it in step with the camera's hardware
 * correction table and the processor's gain-correction switch. A table can come from a file, from
 * single-pixel edits, from a copy of the camera table, or from a live flat frame; for the live
 * frame, the class registers itself as a frame computer and waits for one. Each of these paths, on
 * success, sets the sync flag, which raises DataChanged on registered callbacks. Pixel lookups
 * flip the row index when the raw source's Lens flag is set. Most members look up the raw data
 * source trunk again on each call rather than caching it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    public class GainTable : ISWGainCorrection, IFrameComputer
    {
		private readonly ICoreLogicTrunk _trunk;
		private IList<float> _data;
		/// <summary>
		/// Signalled by ReceiveFrame once a captured frame has been turned into a table or
		/// rejected; CreateTable blocks on it.
		/// </summary>
		private readonly ManualResetEvent _frameCreated;
		private bool _inSync;
		private readonly ServerChangeCollection<ISWCorrectionChange> _callbacks;
		private readonly IProcessor _processor;
		/// <summary>
		/// Camera hardware correction state saved when software correction is switched on, and
		/// restored when it is switched off.
		/// </summary>
		private bool _cameraCorrectionEnabled;
		/// <summary>
		/// Toggles on each received frame, so only every second frame is turned into a table; the
		/// first one after registration is discarded.
		/// </summary>
		private bool _frameRecievedForAdding;

		public GainTable(ICoreLogicTrunk trunk)
		{
            _frameCreated= new ManualResetEvent(false);

            UniqueKey = Guid.NewGuid().ToString();

			this._trunk = trunk ?? throw new ArgumentNullException(nameof(trunk));
			_callbacks = new ServerChangeCollection<ISWCorrectionChange>();

            _processor = (IProcessor)trunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString());

			if (_processor == null)
				throw new InvalidOperationException("GainTable was unable to find the processor in the trunk");

			// The raw data source trunk is optional here, but when it is present its trigger must
			// exist; its gain-correction object stays optional.
			var rawSourceTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            if (rawSourceTrunk != null)
			{
				
				var hTrigger = (ISupportServerChange)rawSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());
				if(hTrigger == null)
					throw new InvalidOperationException("GainTable unable to find Trigger in RawDataSourceTrunk");

				var tRouter = new TriggerRouter("GainTable");
				// A change of trigger type marks the table out of sync.
				tRouter.TriggerTypeChange += tRouter_TriggerTypeChange;
				if (!hTrigger.AddCallback(tRouter))
					throw new InvalidOperationException("GainTable unable to register for Trigger change events");

				var hCorrect = (ISupportServerChange) rawSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.GAIN_CORRECTION.ToString());

				if (hCorrect != null)
				{
					var cRouter = new GainCorrectionRouter("GainTable");
					cRouter.OnOffChange += r_OnOffChange;
					if (!hCorrect.AddCallback(cRouter))
						throw new InvalidOperationException("GainTable is unable to register for on/off change events");
				}
			}
		}

		/// <summary>
		/// Runs when the camera's hardware correction is switched. If it was switched on while
		/// software correction is on, software correction is turned off directly on the processor
		/// and callbacks are told. This bypasses SWGainCorrect, so the saved camera state is not
		/// restored here.
		/// </summary>
		private void r_OnOffChange(object sender)
		{
			if(!(sender is IGainCorrection correct))
				throw new ArgumentException("Expecting an IGainCorrection here");

			if(!correct.GainCorrection || !SWGainCorrect)
				return;

			_processor.GainCorrectionOn = false;
			_callbacks.CallAll(cb => cb.SWCorrectionChanged(this));
		}

		/// <summary>
		/// Marks the table as out of sync with the camera
		/// </summary>
		void tRouter_TriggerTypeChange(object sender)
		{
			Synchronized = false;
		}

		public IList<float> Data
		{
			get => _data;
        }

		/// <summary>
		/// Stores each value as an 8-byte double, the format Read expects; returns false when there
		/// is no table or on any I/O error.
		/// </summary>
		public bool Write(string fileName)
		{
			if (Data == null)
				return false;
			try
			{
				var write = new BinaryWriter(new FileStream(fileName, FileMode.Create));
				foreach (var d in Data)
				{
					write.Write((double)d);
				}
				write.Close();
			}
			catch
			{
				return false;
			}
			return true;
		}

		public bool Read(string fileName)
		{
			// The table is cleared before reading, so after any failure Data is an empty list
			// rather than the previous table.
			_data = new List<float>();
			IList<float> tmpData = new List<float>();
			BinaryReader read = null;
			try
			{
				var fs = File.OpenRead(fileName);
				read = new BinaryReader(fs);
				// Reads whole doubles only, and any trailing bytes fewer than eight are ignored;
				// each value is narrowed to float.
				while (fs.Position + sizeof(double) <= fs.Length)
				{
					tmpData.Add((float)read.ReadDouble());
	}
			}
			catch
			{
				read?.Close();
				_callbacks.CallAll(cb => cb.FileReadFailed(this));
				return false;
			}
			read.Close();

			var dataSourceTrunk = (ICoreLogicTrunk)_trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

			if (dataSourceTrunk == null)
				throw new InvalidOperationException("GainTable was unable to find the raw data source trunk in the trunk");

			var rawDataSource = (IRawDataSource)dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

			if (rawDataSource == null)
				throw new InvalidOperationException("Unable to get the raw data source");

			var frameFormat = rawDataSource.CurrentFrameFormat;
			var height = frameFormat.Height;
			var width = frameFormat.Width;
			// The value count must match the current frame size: a 640x480 frame needs exactly
			// 307200 doubles (2457600 bytes), and any other count is reported as a read failure.
			if (tmpData.Count != height*width )
			{
				_callbacks.CallAll(cb => cb.FileReadFailed(this));
				return false;
			}
				
			_data = tmpData;
			Synchronized = false;
			return true;
		}

		/// <summary>
		/// Getter with side effects: it captures a flat frame and builds the table from it,
		/// blocking until ReceiveFrame signals. It then restores the source's run state, the
		/// processor settings and the Lens flag, and returns whether a table was produced.
		/// </summary>
		public bool CreateTable
		{
			get
			{
	
				var dataSourceTrunk = (ICoreLogicTrunk) _trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

				if (dataSourceTrunk == null)
					throw new InvalidOperationException("GainTable was unable to find the raw data source trunk in the trunk");

				var rawDataSource = (IRawDataSource) dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

				if (rawDataSource == null)
					return false;

				var lens = rawDataSource.Lens;
				rawDataSource.Lens = true; //use an unlensed frame for the data source

				var fcm = (IManageFrameComputers) _trunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString());
				if (fcm == null)
					throw new InvalidOperationException("GainTable was unable to find the Frame Computer Manager in the trunk");

				var ssStop = (ISourceStartStop) _trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString());
				if (ssStop == null)
					throw new InvalidOperationException("GainTable was unable to find SourceStartStop in the trunk");
				var running = ssStop.Status == DataSourceStatus.Running;

				// The source is stopped so processor settings change between frames. It is
				// restarted for capture and stopped again afterwards only if it was not running
				// before.
				if (running)
					ssStop.Stop();

				var processorState = (_processor as IPersistent)?.GetState();

				//use default processor values...
				_processor.Convolution = ConvolutionAlgorithm.Disabled;
				_processor.FrameSummingCount = 1;
				// The captured frame is averaged over 64 frames with convolution off; the previous
				// processor state is restored after capture.
				_processor.FrameAverageCount = 64;

				fcm.AddFrameComputer(this);
				// Reset before starting, so a signal left from an earlier capture cannot release
				// the wait.
				_frameCreated.Reset();
				ssStop.Start();
				// Blocks the calling thread until ReceiveFrame either fills the table or rejects a
				// pixel.
				_frameCreated.WaitOne();

				if (!running)
					ssStop.Stop();
				fcm.RemoveFrameComputer(this);

				(_processor as IPersistent)?.SetState(processorState);

				Synchronized = false;
				rawDataSource.Lens = lens;

				return _data != null;
			}
		}

		public bool PersistDataToCamera
		{
			get
			{
				// Already in sync, so nothing is written to the camera.
				if (_inSync)
					return _inSync;

				if (_data == null)
					return false;

				var dataSourceTrunk = (ICoreLogicTrunk) _trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

				var cc = (IPyrocamIVGainCorrection)dataSourceTrunk?.GetInterfaceX(RawDataSourceInterfaces.GAIN_CORRECTION.ToString());
				if (cc == null)
					return false;

				// The camera takes an array, so the list is copied element by element.
				var setTable = new float[_data.Count];
				for (var i = 0; i < _data.Count; i++)
					setTable[i] = _data[i];

				cc.Table = setTable;

				Synchronized = true; //SetValue and Reset both set the insync flag false

				return true;
			}
		}

		public bool InSync
		{
			get { return _inSync; }
			set
			{
				if (!value)  // not supported
					return;

				// Setting true pulls the camera's current table into this object, replacing any
				// local table, and marks it in sync; if the camera has no table nothing changes.
				var dataSourceTrunk = (ICoreLogicTrunk) _trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
			
				var cc = (IPyrocamIVGainCorrection) dataSourceTrunk?.GetInterfaceX(RawDataSourceInterfaces.GAIN_CORRECTION.ToString());
				var corrTbl = cc?.Table;
				if (corrTbl == null)
					return;

				_data = new List<float>();
				foreach(var c in corrTbl)
					_data.Add(c);
				Synchronized = true;
			}
		}

		public void ComputeFrame() { }

		public FrameComputingPriority ComputingPriority => FrameComputingPriority.FRAME;

		public void ReceiveFrame(IFrame frame)
		{
			// The first frame delivered is skipped and the next one is used; the flag then resets,
			// so the pattern repeats on later frames.
			if (!_frameRecievedForAdding)
			{
				_frameRecievedForAdding = true;
				return;
			}
			_frameRecievedForAdding = false;

			//see if we have a valid table, first get the average value
			var sum = 0L;
			_data = new List<float>();
			foreach (var d in frame.Data)
				sum += d;

			var average = (double) sum/frame.Data.Length; //avg exposure

			//make sure we don't have any really dead pixels;
			var height = frame.Height;
			var width = frame.Width;
			var data = frame.Data;
			for (var y = 0; y < height; y++)
				for (var x = 0; x < width; x++)
				{
					// Each correction is the frame average divided by the pixel value, rounded to
					// two places. With an average of 1000, a pixel of 500 gives 2.0, while 300
					// gives 3.33 and 4000 gives 0.25, both rejected. A zero pixel gives infinity
					// and is also rejected.
					var correction = (float) Math.Round(average / data[(y * width + x)],2);
					// The first pixel outside 0.33 to 3.0 discards the whole table and records its
					// location. It still releases the waiting CreateTable.
					if (correction > 3.0 || correction < .33) //this is a failed pixel
					{
						_data = null;
						FailedPixelLocation = new Pixel(x, y);
                        _callbacks.CallAll(cb => cb.TableCreationFailed(this));
						_frameCreated.Set();
						return;
					}

					// Values are added row by row, so a pixel's index is y * width + x in frame
					// order.
					_data.Add(correction);
				}
			_frameCreated.Set();
		}

		public string UniqueKey { get; }

		public bool AddCallback(IServerChange callback)
		{
			return _callbacks.AddCallback(callback as ISWCorrectionChange);
		}

		public void EventRefresh(IServerChange callback)
		{
			// Pushes both current-state notifications to this one callback only; a callback of any
			// other type is ignored.
			var lcallback = callback as ISWCorrectionChange;
			if(lcallback == null)
				return;
			lcallback.DataChanged(this);
			lcallback.SWCorrectionChanged(this);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _callbacks.RemoveCallback(callback as ISWCorrectionChange);
		}

		/// <summary>
		/// Sets the sync flag and notifies the callbacks that the data changed
		/// </summary>
		private bool Synchronized
		{
			// Every change of the sync flag, true or false, raises DataChanged on all callbacks.
			set
			{
				_inSync = value;
				_callbacks.CallAll(cb=> cb.DataChanged(this));
			}
		}

		public bool SWGainCorrect
		{
			get { return _processor.GainCorrectionOn; }
			set
			{
				// No-op when the value is unchanged, or when turning on with no table.
				if (value == _processor.GainCorrectionOn)
					return;

				if (value && _data == null)
					return;

				var dataSourceTrunk = (ICoreLogicTrunk) _trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

				if (dataSourceTrunk == null)
					throw new InvalidOperationException("GainTable was unable to find the raw data source trunk in the trunk");

				var cc = (IPyrocamIVGainCorrection)dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.GAIN_CORRECTION.ToString());
				if (cc == null)
					throw new InvalidOperationException("Unable to find the gain correction object in the trunk");

				if (value) //turning on...store the current camera correction state
				{
					_cameraCorrectionEnabled = cc.GainCorrection;
					cc.GainCorrection = false; //always turn off camera correction on swgain correct
				}
				else
					cc.GainCorrection = _cameraCorrectionEnabled; //restore the camera correction on off state

				_processor.GainCorrectionOn = value;
				_callbacks.CallAll(cb=>cb.SWCorrectionChanged(this));
			}
		}

		/// <summary>
		/// Coordinates outside the current frame are ignored silently.
		/// </summary>
		public void SetValue(IPixel p, float correctionValue)
		{
			var dataSourceTrunk = (ICoreLogicTrunk) _trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

			if (dataSourceTrunk == null)
				throw new InvalidOperationException("GainTable was unable to find the raw data source trunk in the trunk");

			var rawDataSource = (IRawDataSource) dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

			if (rawDataSource == null)
				throw new InvalidOperationException("Unable to get the raw data source");

			var frameFormat = rawDataSource.CurrentFrameFormat;
			var width = frameFormat.Width;
			var height = frameFormat.Height;

			//do bounds checking
			if (p.X >= width || p.X < 0 ||
				p.Y >= height || p.Y < 0)
				return;

			// With a 640x480 frame and Lens set, pixel (10,0) maps to row 479, giving index
			// 479*640+10 = 306570; without Lens it is index 10.
			var index = p.Y * width + p.X;
			if (rawDataSource.Lens) //flip row, since the sw table is lensed to match the frame, the data is unlensed
				index = ((height - 1) - p.Y) * width + p.X;

			var createdNow = false;
			if (_data == null)
			{
				createdNow = true;
				// With no table, Reset builds one of all 1.0. createdNow then forces the write and
				// the notification even when the new value is 1.0.
				Reset();
			}

			if (_data[index] == correctionValue && !createdNow) //no change..
				return;

			_data[index] = correctionValue; //set value

			if (_processor.GainCorrectionOn) //force a reload of the processor correction
				_processor.GainCorrectionOn = true;

			Synchronized = false;
		}

		/// <summary>
		/// Restores unity gain (1.0) for every pixel of the current frame size and marks the table
		/// out of sync. The list is rebuilt when it is missing or of another size, and overwritten
		/// in place otherwise.
		/// </summary>
		public void Reset()
		{
			var dataSourceTrunk = (ICoreLogicTrunk) _trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

			if (dataSourceTrunk == null)
				throw new InvalidOperationException("GainTable was unable to find the raw data source trunk in the trunk");

			var rawDataSource = (IRawDataSource) dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

			if (rawDataSource == null)
				throw new InvalidOperationException("Unable to get the raw data source");

			var frameFormat = rawDataSource.CurrentFrameFormat;
			var width = frameFormat.Width;
			var height = frameFormat.Height;

			//If this is the first time, the tables are the wrong size. Dump everything and resize
			if (_data == null || _data.Count != width * height)
			{
				_data =  new List<float>();
				for (var i = 0; i < width * height; i++)
					_data.Add(1.0f);
			}
			else
			{
				for (var i = 0; i < width*height; i++)
					_data[i] = 1.0f;
			}
			Synchronized = false;
		}

		public float GetCorrectionValue(IPixel p)
		{
			var dataSourceTrunk = (ICoreLogicTrunk) _trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

			if (dataSourceTrunk == null)
				throw new InvalidOperationException("GainTable was unable to find the raw data source trunk in the trunk");

			var rawDataSource = (IRawDataSource) dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

			if (rawDataSource == null)
				throw new InvalidOperationException("Unable to get the raw data source");

			var frameFormat = rawDataSource.CurrentFrameFormat;
			var width = frameFormat.Width;
			var height = frameFormat.Height;

			// Returns 0 when there is no table of the current frame size or the pixel is out of
			// bounds; 0 is below the 1/3 minimum from GetGainRange, so it is never a valid gain.
			if (_data == null || _data.Count != width*height)
				return 0.0f;
			var x = p.X;
			var y = p.Y;

			//bounds check
			if (x > width-1 || y > height-1 || x < 0 || y < 0)
				return 0.0f;

			// The row is flipped when Lens is set, the same mapping SetValue uses.
			if (!rawDataSource.Lens)
				return _data[(y * width) + x];

			return _data[(((height - 1) - y) * width) + x];
		}

		/// <summary>
		/// Reports the editable gain limits: 1/3 to 3 in steps of 0.01, close to the band
		/// ReceiveFrame uses to reject pixels.
		/// </summary>
		public void GetGainRange(out float min, out float max, out float incr)
		{
			max = 3;
			min = 1 / max;
            incr = 0.01f;
		}

		/// <summary>
		/// Set by ReceiveFrame to the first pixel whose correction fell outside the band; a later
		/// successful capture does not clear it.
		/// </summary>
		public IPixel FailedPixelLocation {get; private set;}
	}
}
