/*
 * Reports and changes the camera's binning as an "NxN" string through the raw data source found in
 * the trunk. The getter reads the current frame format. The setter checks the value against the
 * per-model list from GetSupportedBinning, then rewrites the binning field of the comma-separated
 * frame format name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Quabevel;


namespace Fenreria.Source.QuabevelCamera
{
	public class QuabevelBinning : SingletonRefObject, IBinning
	{
		private IList<string> _supportedFormats = new List<string>();
		private readonly IQuabevelRawDataSource _rds;

		public QuabevelBinning(ICoreLogicTrunk trunk) : base()
		{
			_rds = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IQuabevelRawDataSource;

			// Every member reads the raw data source, so construction fails without it.
			if (_rds == null)
				throw new InvalidOperationException("QuabevelBinning unable to find RawDataSource in trunk");
		}

		public string Binning
		{
			get
			{
				if (_rds.CurrentFrameFormat == null)
					throw new InvalidOperationException("QuabevelBinning is unable to get the format from the rds");

				return _rds.CurrentFrameFormat.BinningX.ToString() + "x" + _rds.CurrentFrameFormat.BinningY.ToString();
			}

			set
			{
				if (_supportedFormats.Count == 0)
					_supportedFormats = GetSupportedBinning();

				if (!_supportedFormats.Contains(value))
					return;

				// Only the first character is kept, so "4x4" becomes "4"; this works because every
				// supported value is single-digit and square.
				var value_str = value.Substring(0, 1);
				var currentFormat = _rds.CurrentFrameFormatName.Split(',');
				// The fifth comma-separated field of the format name holds the binning; if it
				// already matches, nothing is sent to the camera.
				if (value_str == currentFormat[4])
					return;

				_rds.SetFrameFormatByName(String.Format("{0},{1},{2},{3},{4},{5}", currentFormat[0], currentFormat[1], currentFormat[2], currentFormat[3], value_str, value_str == "1" ? BinType.Sample : BinType.Binning));
			}
		}

		public IList<string> GetSupportedBinning()
		{
			if (_supportedFormats.Count > 0) return _supportedFormats;

			var lModel = _rds.LucamModel;

			// BENCH gets an empty list, so the cache never fills, the list is rebuilt on every
			// call, and the setter ignores every value.
			if (lModel == LucamModel.BENCH) return _supportedFormats;

			_supportedFormats.Add("1x1");
			_supportedFormats.Add("2x2");
			switch (lModel)
			{
				case (LucamModel.NEARIR):
					_supportedFormats.Add("4x4");
					_supportedFormats.Add("8x8");
					break;
				case (LucamModel.VISIBLE):
					_supportedFormats.Add("3x3");
					_supportedFormats.Add("4x4");
					_supportedFormats.Add("8x8");
					break;
				default:
					break;
			}

			return _supportedFormats;
		}
	}
}
