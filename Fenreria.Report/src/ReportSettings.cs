/*
 * Holds which report sections are on, plus a set of named partition flags, and notifies registered
 * IReportChange listeners when one changes. Each boolean setter fires its matching callback only
 * on a real change. EventRefresh pushes the full current state to a single listener. GetState
 * saves a set of keys chosen by application type. SetState restores whichever keys are present
 * through the same setters, so restoring also notifies listeners.
 */
using System;
using System.Collections.Generic;

using EvsaLix.Application;
using EvsaLix.Configuration;

using Fenreria.Interfaces.Report;

using Fenreria.Shared;

using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Report
{

public class ReportSettings : IReportSettings, ISupportServerChange, IPersistent
{
	/// <summary>
	/// Partition flags round-trip as text: ToString writes "A=True,B=False", and FromString parses
	/// that back.
	/// </summary>
	private class PartitionDictionary : Dictionary<string, bool>
	{
		public override string ToString()
		{
			string[] strings = new string[Count];
			int count = 0;
			foreach (string key in Keys)
			{
				strings[count++] = key + "=" + this[key].ToString();
			}
			return string.Join(",", strings);
		}
		/// <summary>
		/// A comma-separated piece that does not split on '=' into exactly two parts is skipped, so
		/// an empty string gives an empty dictionary. In "A=True,B=x", bool.Parse throws on "x". A
		/// repeated name makes Add throw. Names must not contain ',' or '='.
		/// </summary>
		public static PartitionDictionary FromString(string s)
		{
			PartitionDictionary d = new PartitionDictionary();
			string[] pairs = s.Split(',');
			foreach (string pair in pairs)
			{
				string[] p = pair.Split('=');
				if (p.Length == 2)
				{
					d.Add(p[0], bool.Parse(p[1]));
				}
			}
			return d;
		}
	}

	private readonly ApplicationTypes _applicationType;

	/// <summary>
	/// Results and both beam displays start on, and every other flag starts off.
	/// </summary>
	private bool _results = true;

	private bool _histogram;

	private bool _beamDisplay3D = true;

	private bool _beamDisplay2D = true;

	private bool _beamProfileX;

	private bool _beamProfileY;

	private bool _positionalStability;

	private bool _stripCharts;

	private bool _setup;

	private bool _separatePages;

	private bool _comment;

	private readonly PartitionDictionary _partitionsDictionary = new PartitionDictionary();

	private bool _centerDelta;

	private bool _centerDeltaX;

	private bool _centerDeltaY;

	private bool _peakDelta;

	private bool _peakDeltaX;

	private bool _peakDeltaY;

	/// <summary>
	/// These are the listeners that the property setters notify, filled by AddCallback and trimmed
	/// by RemoveCallback.
	/// </summary>
	protected ServerChangeCollection<IReportChange> _settingsCallbacks = new ServerChangeCollection<IReportChange>();

	public ReportSettings(ApplicationTypes applicationType)
	{
		// The type is fixed here and affects only which keys GetState writes.
		_applicationType = applicationType;
	}

	public bool Results
	{
		get => _results;
		set
		{
			// Returning early on an unchanged value keeps listeners from hearing repeats, even
			// when SetState restores a value already held. Every boolean setter below follows the
			// same pattern.
			if (_results == value) return;

			_results = value;

			_settingsCallbacks.CallAll(cb => cb.ReportResults(_results));
		}
	}

	public bool BeamDisplay2D
	{
		get => _beamDisplay2D;
		set
		{
			if (_beamDisplay2D == value) return;

			_beamDisplay2D = value;

			_settingsCallbacks.CallAll(cb => cb.ReportBeamDisplay2D(_beamDisplay2D));
		}
	}

	public bool BeamDisplay3D
	{
		get => _beamDisplay3D;
		set
		{
			if (_beamDisplay3D == value) return;

			_beamDisplay3D = value;

			_settingsCallbacks.CallAll(cb => cb.ReportBeamDisplay3D(_beamDisplay3D));
		}
	}

	public bool Histogram
	{
		get => _histogram;
		set
		{
			if (_histogram == value) return;

			_histogram = value;

			_settingsCallbacks.CallAll(cb => cb.ReportHistogram(_histogram));
		}
	}

	public bool BeamProfileX
	{
		get => _beamProfileX;
		set
		{
			if (_beamProfileX == value) return;

			_beamProfileX = value;

			_settingsCallbacks.CallAll(cb => cb.ReportBeamProfileX(_beamProfileX));
		}
	}

	public bool BeamProfileY
	{
		get => _beamProfileY;
		set
		{
			if (_beamProfileY == value) return;

			_beamProfileY = value;

			_settingsCallbacks.CallAll(cb => cb.ReportBeamProfileY(_beamProfileY));
		}
	}

	public bool Setup
	{
		get => _setup;
		set
		{
			if (_setup == value) return;

			_setup = value;

			_settingsCallbacks.CallAll(cb => cb.ReportSetup(_setup));
		}
	}

	public bool PositionalStability
	{
		get => _positionalStability;
		set
		{
			if (_positionalStability == value) return;

			_positionalStability = value;

			_settingsCallbacks.CallAll(cb => cb.ReportPositionalStability(_positionalStability));
		}
	}

	public bool StripCharts
	{
		get => _stripCharts;
		set
		{
			if (_stripCharts == value) return;

			_stripCharts = value;

			_settingsCallbacks.CallAll(cb => cb.ReportStripCharts(_stripCharts));
		}
	}

	public bool Comment
	{
		get => _comment;
		set
		{
			if (_comment == value) return;

			_comment = value;

			_settingsCallbacks.CallAll(cb => cb.ReportComment(_comment));
		}
	}

	public bool SeparatePages
	{
		get => _separatePages;
		set
		{
			if (_separatePages == value) return;

			_separatePages = value;

			_settingsCallbacks.CallAll(cb => cb.ReportSeparatePages(_separatePages));
		}
	}

	public bool PeakDelta
	{
		get => _peakDelta;
		set
		{
			if (_peakDelta == value) return;

			_peakDelta = value;

			_settingsCallbacks.CallAll(cb => cb.ReportPeakDelta(_peakDelta));
		}
	}

	public bool PeakDeltaX
	{
		get => _peakDeltaX;
		set
		{
			if (_peakDeltaX == value) return;

			_peakDeltaX = value;

			_settingsCallbacks.CallAll(cb => cb.ReportPeakDeltaX(_peakDeltaX));
		}
	}

	public bool PeakDeltaY
	{
		get => _peakDeltaY;
		set
		{
			if (_peakDeltaY == value) return;

			_peakDeltaY = value;

			_settingsCallbacks.CallAll(cb => cb.ReportPeakDeltaY(_peakDeltaY));
		}
	}

	public bool CenterDelta
	{
		get => _centerDelta;
		set
		{
			if (_centerDelta == value) return;

			_centerDelta = value;

			_settingsCallbacks.CallAll(cb => cb.ReportCenterDelta(_centerDelta));
		}
	}

	public bool CenterDeltaX
	{
		get => _centerDeltaX;
		set
		{
			if (_centerDeltaX == value) return;

			_centerDeltaX = value;

			_settingsCallbacks.CallAll(cb => cb.ReportCenterDeltaX(_centerDeltaX));
		}
	}

	public bool CenterDeltaY
	{
		get => _centerDeltaY;
		set
		{
			if (_centerDeltaY == value) return;

			_centerDeltaY = value;

			_settingsCallbacks.CallAll(cb => cb.ReportCenterDeltaY(_centerDeltaY));
		}
	}

	public IDictionary<string, bool> Partitions
	{
		get
		{
			return _partitionsDictionary;
		}
		set
		{
			// The copy matters when a caller passes this same dictionary back: without it, Clear
			// would empty the source before the loop reads it. A null value throws here, before
			// anything is cleared.
			value = new Dictionary<string, bool>(value);
			_partitionsDictionary.Clear();
			foreach (string key in value.Keys)
			{
				_partitionsDictionary.Add(key, value[key]);
			}
			// Unlike the boolean setters, this notifies on every assignment, even if the contents
			// did not change.
			_settingsCallbacks.CallAll(cb => cb.ReportPartitionsDict(_partitionsDictionary));
		}
	}

	public bool AddCallback(IServerChange callback)
	{
		return _settingsCallbacks.AddCallback(callback as IReportChange);
	}

	public bool RemoveCallback(IServerChange callback)
	{
		return _settingsCallbacks.RemoveCallback(callback as IReportChange);
	}

	public void EventRefresh(IServerChange callback)
	{
		// Listeners that are not IReportChange are ignored. The calls below send every value
		// whether or not it changed, so a new listener can catch up.
		if (!(callback is IReportChange cb)) return;

		cb.ReportBeamDisplay2D(_beamDisplay2D);
		cb.ReportBeamDisplay3D(_beamDisplay3D);
		cb.ReportBeamProfileX(_beamProfileX);
		cb.ReportBeamProfileY(_beamProfileY);
		cb.ReportPositionalStability(_positionalStability);
		cb.ReportCenterDelta(_centerDelta);
		cb.ReportCenterDeltaX(_centerDeltaX);
		cb.ReportCenterDeltaY(_centerDeltaY);
		cb.ReportComment(_comment);
		cb.ReportHistogram(_histogram);
		cb.ReportPeakDelta(_peakDelta);
		cb.ReportPeakDeltaX(_peakDeltaX);
		cb.ReportPeakDeltaY(_peakDeltaY);
		cb.ReportResults(_results);
		cb.ReportSeparatePages(_separatePages);
		cb.ReportSetup(_setup);
		cb.ReportStripCharts(_stripCharts);
		cb.ReportPartitionsDict(_partitionsDictionary);
	}
	// IPersistent Members

	public IPersistentStateDictionary GetState()
	{
		// The keys saved depend on application type. MODE_EXPLORER saves only the first six.
		// CAMERA_SNAP adds the next four, for ten. Any other type saves all eighteen, including
		// PARTITIONS.
		IPersistentStateDictionary s = new PersistentStateDictionary();
		s.Add("RESULTS", _results);
		s.Add("TWOD", _beamDisplay2D);
		s.Add("THREED", _beamDisplay3D);
		s.Add("SETUP", _setup);
		s.Add("COMMENT", _comment);
		s.Add("SEPARATE", _separatePages);
		if (_applicationType != ApplicationTypes.MODE_EXPLORER)
		{
			s.Add("STABILITY", _positionalStability);
			s.Add("STRIP_CHARTS", _stripCharts);
			s.Add("ONED1", _beamProfileX);
			s.Add("ONED2", _beamProfileY);
			if (_applicationType != ApplicationTypes.CAMERA_SNAP)
			{
				s.Add("HISTOGRAM", _histogram);
				s.Add("PEAK_DELTA", _peakDelta);
				s.Add("PEAK_DELTA_X", _peakDeltaX);
				s.Add("PEAK_DELTA_Y", _peakDeltaY);
				s.Add("CENTER_DELTA", _centerDelta);
				s.Add("CENTER_DELTA_X", _centerDeltaX);
				s.Add("CENTER_DELTA_Y", _centerDeltaY);
				// Partitions is typed as IDictionary, but the call still reaches
				// PartitionDictionary.ToString, so flags A on and B off are saved as
				// "A=True,B=False".
				s.Add("PARTITIONS", Partitions.ToString());
			}
		}

		return s;
	}

	public void SetState(IPersistentStateDictionary nodes)
	{
		// Each key is tried on its own, whatever the application type. A missing key keeps the
		// current value. A value that is not a boxed bool makes the cast throw, and the swallowed
		// exception skips just that key.
		if (nodes.ContainsKey("RESULTS"))
		{
			try
			{
				Results = (bool)nodes["RESULTS"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("TWOD"))
		{
			try
			{
				BeamDisplay2D = (bool)nodes["TWOD"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("THREED"))
		{
			try
			{
				BeamDisplay3D = (bool)nodes["THREED"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("HISTOGRAM"))
		{
			try
			{
				Histogram = (bool)nodes["HISTOGRAM"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("ONED1"))
		{
			try
			{
				BeamProfileX = (bool)nodes["ONED1"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("ONED2"))
		{
			try
			{
				BeamProfileY = (bool)nodes["ONED2"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("STABILITY"))
		{
			try
			{
				PositionalStability = (bool)nodes["STABILITY"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("STRIP_CHARTS"))
		{
			try
			{
				StripCharts = (bool)nodes["STRIP_CHARTS"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("COMMENT"))
		{
			try
			{
				Comment = (bool)nodes["COMMENT"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("SETUP"))
		{
			try
			{
				Setup = (bool)nodes["SETUP"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("SEPARATE"))
		{
			try
			{
				SeparatePages = (bool)nodes["SEPARATE"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("PEAK_DELTA"))
		{
			try
			{
				PeakDelta = (bool)nodes["PEAK_DELTA"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("PEAK_DELTA_X"))
		{
			try
			{
				PeakDeltaX = (bool)nodes["PEAK_DELTA_X"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("PEAK_DELTA_Y"))
		{
			try
			{
				PeakDeltaY = (bool)nodes["PEAK_DELTA_Y"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("CENTER_DELTA"))
		{
			try
			{
				CenterDelta = (bool)nodes["CENTER_DELTA"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("CENTER_DELTA_X"))
		{
			try
			{
				CenterDeltaX = (bool)nodes["CENTER_DELTA_X"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("CENTER_DELTA_Y"))
		{
			try
			{
				CenterDeltaY = (bool)nodes["CENTER_DELTA_Y"];
			}
			catch (Exception)
			{
			}
		}

		if (nodes.ContainsKey("PARTITIONS"))
		{
			try
			{
				object o = nodes["PARTITIONS"];
				// Partitions come either as the text GetState writes or as a Dictionary<string,
				// bool>. A parse failure, or a value of any other kind, throws before any
				// partition is cleared, so the existing set stays.
				if (o is string result)
					Partitions = PartitionDictionary.FromString(result);
				else
					Partitions = (Dictionary<string, bool>)o;
			}
			catch (Exception)
			{
			}
		}
	}
}
}
