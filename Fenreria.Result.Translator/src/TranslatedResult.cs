/*
 * Wraps one result from a result engine and exposes it converted by a unit translator chosen from
 * the result's type, together with units, format, display name, ISO state and pass/fail limits,
 * and pushes every change to registered listeners. The constructor parses the name, resolves the
 * result or one of its statistics, picks the translator and wires the change routers. Raw values
 * arrive through the ResultChangeRouter handlers, are cached untranslated and then translated, so
 * a translator or format change can re-run translation on the cached values. The result itself is
 * subscribed to only in AddCallback, and the collection's Empty handler unsubscribes from the
 * result, enumerator and translator. Format, the manual-format flag and any translator state
 * round-trip through GetState and SetState.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using EvsaLix.Results;

namespace Fenreria.Result.Translator
{
	public class TranslatedResult : ITranslatedResult, ISupportServerChange, IPersistent
	{
		/// <summary>
		/// The name exactly as passed, including any ".Displayed" suffix; it is the key handed to
		/// RemoveTranslatedResult on teardown.
		/// </summary>
		private readonly string _fullResultName;
		private string _displayName;
		/// <summary>
		/// Second dot-separated piece of the name; it keys every translator lookup and the
		/// display-name lookup, and NameChange replaces it.
		/// </summary>
		private string _resultOnlyName;
		/// <summary>
		/// Empty unless the name starts with "STATISTIC", in which case it is the third piece and
		/// also serves as the display name.
		/// </summary>
		private readonly string _statName;
		private readonly ResultChangeRouter _resultRouter;
		private readonly IResult _result;
		/// <summary>
		/// Raw, untranslated value kept so that UpdateValue can translate it again after the
		/// translator or format changes.
		/// </summary>
		private double? _lastResultValue;
		private object _lastOResultValue;
		/// <summary>
		/// Translated value for normal results; for date-time results it holds the raw number
		/// unchanged.
		/// </summary>
		private double? _value;
		private DateTime? _dateTimeValue;
		private bool _isIso;
		private IResultTranslator _resultTranslatorCLT;
		/// <summary>
		/// True only while AddCallback registers the router with the result, so NameChange ignores
		/// any events raised during that registration.
		/// </summary>
		private bool _initializing;
		private readonly IEnumerateResultNames _enumerator;
		private readonly ResultEnumeratorChangeRouter _resultEnumeratorChangeRouter;
		private ITranslateResults _translator;
		/// <summary>
		/// Once set, SyncTranslator stops replacing Format with the translator's default; it is
		/// persisted with the state.
		/// </summary>
		private bool _formatManuallyChanged;
		private ResultType _myType;
		/// <summary>
		/// Raw limits as last read from the result; the two fields after these hold their
		/// translated forms, which listeners see.
		/// </summary>
		private double? _lastResultPassFailMin;
		private double? _lastResultPassFailMax;
		private double? _passFailMin;
		private double? _passFailMax;
		/// <summary>
		/// Selects which value channel ResultChange and EventRefresh use; SetTranslator resets it
		/// on every type change.
		/// </summary>
		private CalcType _myCalcType = CalcType.NORMAL;
		private enum CalcType
		{
			NORMAL,
			DATE_TIME,
			OBJECT
		}

		#region Construction methods
		/// <summary>
		/// Example: "STATISTIC.Power.Mean.Displayed" loses its suffix and splits into STATISTIC,
		/// Power and Mean, giving result-only name "Power", stat name "Mean" and lookup name RESULT
		/// + ".Power"; a fourth piece is appended to the lookup name and a fifth is passed to
		/// NewStatistic. The name needs at least one dot, or indexing piece 1 throws.
		/// </summary>
		public TranslatedResult(ISupportInterfaceX resultEngine, IResultTranslator resultTranslatorCLT, string resultName)
		{
			if (resultEngine == null || resultTranslatorCLT == null || resultName == null)
			{
				throw new InvalidOperationException("The TranslatedResult ctor requires a ResultEngine and ResultName parameter");
			}
			_resultTranslatorCLT = resultTranslatorCLT;
			_fullResultName = resultName;
			if (resultName.EndsWith(".Displayed"))
			{
				// Removes the ten characters of ".Displayed", including its dot, so
				// "A.B.Displayed" becomes "A.B".
				resultName = resultName.Remove(resultName.Length - "Displayed".Length - 1);
			}
			string[] statNamePieces = resultName.Split(new char[] { '.' });
			bool isStat = statNamePieces[0] == "STATISTIC";

			_resultOnlyName = statNamePieces[1];

			_statName = string.Empty;
			if (isStat)
			{
				_statName = statNamePieces[2];
				resultName = string.Format("{0}.{1}", ResultEngineInterfaces.RESULT, _resultOnlyName);
				if (statNamePieces.Length > 3)
				{
					resultName += "." + statNamePieces[3];
				}
			}

			_result = resultEngine.GetInterfaceX(resultName) as IResult;
			if (_result == null)
			{
				throw new InvalidOperationException("TranslatedResult unable to get " + resultName);
			}
			if (isStat)
			{
				// If the statistic has no entry named _statName, _result stays the base result and
				// the stat name is still used for display.
				IStatistic stats = statNamePieces.Length > 4 ? _result.NewStatistic(statNamePieces[4]) : _result.NewStatistic();
				if (stats.Results.ContainsKey(_statName))
				{
					_result = stats.Results[_statName];
				}
			}
			_myType = _result.ResultType;
			// Registration with the enumerator is done at construction, unlike the result, which
			// waits for the first listener.
			_enumerator = resultTranslatorCLT.GetInterfaceX("ENUMERATOR") as IEnumerateResultNames;
			if (_enumerator == null)
			{
				throw new InvalidOperationException("The TranslatedResult was unable to get enumerator from translator trunk");
			}
			_resultEnumeratorChangeRouter = new ResultEnumeratorChangeRouter();
			_resultEnumeratorChangeRouter.DisplayNamesChange += new Interfaces.Events.Void_Void(DisplayNamesChange);
			if (!_enumerator.AddCallback(_resultEnumeratorChangeRouter))
			{
				throw new InvalidOperationException("ResultGroupUI failed to register for Enumerator change events");
			}
			// Any DisplayNamesChange raised by this refresh sets DisplayName before any listener
			// is added.
			_enumerator.EventRefresh(_resultEnumeratorChangeRouter);

			// Needs _myType and _resultOnlyName set above, because both the switch and the lookup
			// keys depend on them.
			SetTranslator();
			if (_translator != null)
			{
				// Written to the fields directly, bypassing the setters, so there is no coercion,
				// no manual flag and no notification; for object types this replaces the empty
				// format SetTranslator set whenever a translator was found.
				_format = _translator.DefaultFormat;
				_units = _translator.Units;
			}

			// These handlers receive nothing until AddCallback registers this router with the
			// result.
			_resultRouter = new ResultChangeRouter();
			_resultRouter.NameChange += new Interfaces.Events.Void_Object(NameChange);
			_resultRouter.OResultChange += new Interfaces.Events.Void_Object(OResultChange);
			_resultRouter.ResultChange += new Interfaces.Events.Void_NullableDouble(ResultChange);
			_resultRouter.IsoChange += new Interfaces.Events.Void_Object(IsoChange);
			_resultRouter.PassedChange += new Interfaces.Events.Void_Object(_resultRouter_PassedChange);
			_resultRouter.MinChange += new Interfaces.Events.Void_Object(_resultRouter_MinChange);
			_resultRouter.MaxChange += new Interfaces.Events.Void_Object(_resultRouter_MaxChange);
			_resultRouter.TypeChange += new Interfaces.Events.Void_Object(_resultRouter_TypeChange);
			_isIso = _result.ISO;
			_isoReference = _result.ISOReference;
			_translatorStateChangeRouter.StateChange += new Interfaces.Events.Void_Object(TranslatorStateChanged);

			// Clears _resultTranslatorCLT before calling it, so the Format setter stops reporting
			// to the trunk and a second run of this handler skips RemoveTranslatedResult.
			_callbacks.Empty += delegate
			{
				if (_result == null) return;
				var translator = _resultTranslatorCLT;
				_resultTranslatorCLT = null;
				_result.RemoveCallback(_resultRouter);
				if (translator != null)
					translator.RemoveTranslatedResult(_fullResultName);
				_enumerator?.RemoveCallback(_resultEnumeratorChangeRouter);
				_translator?.RemoveCallback(_translatorStateChangeRouter);
			};
		}
		#endregion

		/// <summary>
		/// The sender must be an ITranslateResults; anything else throws.
		/// </summary>
		private void TranslatorStateChanged(object sender)
		{
			var translator = sender as ITranslateResults;
			if (translator == null)
			{
				throw new InvalidOperationException("Expected an ITranslateResults here");
			}
			SyncTranslator(translator);
		}

		/// <summary>
		/// Pulls units and, unless a format was chosen manually, the default format from the
		/// translator, then re-translates the cached value and any limits already received.
		/// </summary>
		private void SyncTranslator(ITranslateResults translator)
		{
			Units = translator.Units;

			if (_formatManuallyChanged == false)
			{
				Format = translator.DefaultFormat;
				// The Format setter marks the format manual whenever no coercion happened, so the
				// flag is reset here to keep an adopted default from counting as a user choice.
				_formatManuallyChanged = false;
			}
			UpdateValue();

			// Limits never reported by the result stay null and are not re-sent.
			if (_lastResultPassFailMin != null)
			{
				UpdatePassFailMin();
			}
			if (_lastResultPassFailMax != null)
			{
				UpdatePassFailMax();
			}
			
		}
		#region Format
		private string _format = "n3";
		private string _units = string.Empty;
		public string Format
		{
			get { return _format; }
			// Equal strings do nothing. Otherwise the value is coerced; the manual flag is set
			// only when coercion left it unchanged, for example "n2" on an integer translator
			// becomes its default and the flag is untouched. Listeners then get the format,
			// UpdateValue re-sends the value, and the trunk is told the state changed.
			set
			{
				if (_format != value)
				{
					string coercedValue = CoerceFormat(value, _translator);
					if (coercedValue == value)
					{
						_formatManuallyChanged = true;
					}
					_format = coercedValue;
					_callbacks.CallAll(cb => cb.FormatChanged(_format));
					UpdateValue();
					_resultTranslatorCLT?.TranslatedResultStateChanged(this);
				}
			}
		}

		private string _isoReference = string.Empty;

		/// <summary>
		/// Integer and percentage translators force their own default format; any other translator,
		/// or none, keeps the requested format.
		/// </summary>
		protected virtual string CoerceFormat(string format, ITranslateResults translator)
		{
			if (translator is IntegerTranslator || translator is PercentageTranslator)
				return _translator.DefaultFormat;
			return format;
		}

		#endregion

		private void DisplayNamesChange()
		{
			UpdateDisplayName();
		}

		private void UpdateDisplayName()
		{
			// Statistics show their stat name; all other results ask the enumerator for the
			// display name of the result-only name.
			DisplayName = _statName == string.Empty ? _enumerator.GetDisplayName(_resultOnlyName) : _statName;
		}

		public string Units
		{
			get { return _units; }
			set
			{
				// Listeners are notified only when the units actually differ.
				if (_units != value)
				{
					_units = value;
					_callbacks.CallAll(cb => cb.UnitsChanged(_units));
				}
			}
		}

		public string ResultName
		{
			get { return _fullResultName; }
		}

		public string ResultOnlyName
		{
			get { return _resultOnlyName; }
		}

		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				if (_displayName != value)
				{
					_displayName = value;
					_callbacks.CallAll(cb => cb.DisplayNameChanged(_displayName));
				}
			}
		}

		/// <summary>
		/// A single router reused across translator swaps, which lets SetTranslator detach it from
		/// the old translator before attaching it to the new one.
		/// </summary>
		private readonly TranslatedResultStateChangeRouter _translatorStateChangeRouter = new TranslatedResultStateChangeRouter();

		/// <summary>
		/// Stays INCONCLUSIVE until the result reports a PassedChange.
		/// </summary>
		private PassFail _passed = PassFail.INCONCLUSIVE;
		public PassFail Passed
		{
			get { return _passed; }
		}

		public double? PassFailMin
		{
			get
			{
				return _passFailMin;
			}
			set
			{
				// The setter does not touch _passFailMin; it converts the displayed value back to
				// base units and writes it to the result, and _passFailMin follows only when the
				// result reports MinChange. Without a translator, or for null, the value is
				// written unchanged.
				if (_result == null) return;

				_result.Min = (_translator != null && value != null)
					? _translator.TranslateToBase((double)value)
					: value;
			}
		}

		public double? PassFailMax
		{
			get
			{
				return _passFailMax;
			}
			set
			{
				// Same round trip as PassFailMin, through the result's Max and MaxChange.
				if (_result == null) return;

				_result.Max = (_translator != null && value != null)
					? _translator.TranslateToBase((double)value)
					: value;
			}
		}

		/// <summary>
		/// Detaches from the previous translator, resets the calc type and maps _myType to a
		/// translator looked up from the trunk by kind and result-only name. A null or
		/// non-translator answer leaves _translator null. Date-time types get no translator, and an
		/// unknown type throws, which aborts construction or the type-change handler.
		/// </summary>
		private void SetTranslator()
		{
			if (_translator != null)
			{
				_translator.RemoveCallback(_translatorStateChangeRouter);
				_translator = null;
			}
			_myCalcType = CalcType.NORMAL;
			switch (_myType)
			{
				// The kinds of the result libraries' results, each to the translator of its kind
				// (widths, distances and sizes in pixels to the length translator, centroids to the
				// coordinate translators, power/energy to the power/energy translator, a frame's
				// counts to the intensity translator, ...).
				case ResultType.BeamWidth: case ResultType.ResultBeamWidth: case ResultType.Distance: case ResultType.Distance1D:
				case ResultType.Length: case ResultType.RADIUS: case ResultType.Bounds: case ResultType.Mm:
					_translator = GetTranslator(ResultTranslatorInterfaces.LENGTH_TRANSLATOR);
					break;
				case ResultType.XCoordinate: case ResultType.CentroidX: case ResultType.X_COORDINATE: case ResultType.PositionCoordinateX:
				case ResultType.DisplayablePositionX: case ResultType.StatisticReadout:
					_translator = GetTranslator(ResultTranslatorInterfaces.XCOORD_TRANSLATOR);
					break;
				case ResultType.YCoordinate: case ResultType.CentroidY: case ResultType.Y_COORDINATE: case ResultType.PositionCoordinateY:
				case ResultType.DisplayablePositionY: case ResultType.Interval:
					_translator = GetTranslator(ResultTranslatorInterfaces.YCOORD_TRANSLATOR);
					break;
				case ResultType.PowerEnergy: case ResultType.Power: case ResultType.POWER: case ResultType.Energy: case ResultType.DoublePower:
				case ResultType.DoubleTotalPE: case ResultType.Counts:
					_translator = GetTranslator(ResultTranslatorInterfaces.PE_TRANSLATOR);
					break;
				case ResultType.Intensity:
					_translator = GetTranslator(ResultTranslatorInterfaces.INTENSITY_TRANSLATOR);
					break;
				case ResultType.Fluence: case ResultType.DoublePE:
					_translator = GetTranslator(ResultTranslatorInterfaces.FLUENCE_TRANSLATOR);
					break;
				case ResultType.Density2D:
					_translator = GetTranslator(ResultTranslatorInterfaces.STERADIAN_TRANSLATOR);
					break;
				case ResultType.Area: case ResultType.Mm2:
					_translator = GetTranslator(ResultTranslatorInterfaces.AREA_TRANSLATOR);
					break;
				case ResultType.Percentage: case ResultType.Percent: case ResultType.RATIO:
					_translator = GetTranslator(ResultTranslatorInterfaces.PERCENTAGE_TRANSLATOR);
					break;
				case ResultType.Angle:
					_translator = GetTranslator(ResultTranslatorInterfaces.ANGLE_TRANSLATOR);
					break;
				case ResultType.Degrees:
					_translator = GetTranslator(ResultTranslatorInterfaces.DEGREE_TRANSLATOR);
					break;
				case ResultType.ResultInt: case ResultType.ResultPixel: case ResultType.SimpleReadout:
					_translator = GetTranslator(ResultTranslatorInterfaces.INT_TRANSLATOR);
					break;
				case ResultType.Fraction: case ResultType.Scalar: case ResultType.Long: case ResultType.Double:
					_translator = GetTranslator(ResultTranslatorInterfaces.BASE_TRANSLATOR);
					break;
				case ResultType.ResultPixelScale:
					_translator = GetTranslator(ResultTranslatorInterfaces.SCALE_TRANSLATOR);
					break;
				case ResultType.ResultTakenExposure:
					_translator = GetTranslator(ResultTranslatorInterfaces.EXPOSURE_TRANSLATOR);
					break;
				case ResultType.ResultGain:
					_translator = GetTranslator(ResultTranslatorInterfaces.GAIN_TRANSLATOR);
					break;
				case ResultType.ResultBlackLevel:
					_translator = GetTranslator(ResultTranslatorInterfaces.BLACKLEVEL_TRANSLATOR);
					break;
				case ResultType.ResultTemperature:
					_translator = GetTranslator(ResultTranslatorInterfaces.TEMPERATURE_TRANSLATOR);
					break;
				case ResultType.NumberType:
					// These typed lookups go straight to the trunk with a per-type key, but in the
					// same kind-dot-name form GetTranslator builds.
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.IntASNUMBER, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.DoubleType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.DblASNUMBER, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.ComplexType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.CmplxASNUMBER, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.DipoleType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.DipoleASNUMBER, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.PointType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.PointASNUMBER, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.RectType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.RectASNUMBER, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.SizeType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.SizeASNUMBER, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.BooleanType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.BoolASNUMBER, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.IntType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.IntASINT, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.DoubleIntType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.DoubleAsInt, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.RectangleIntType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.RectAsInt, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.MatrixType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.MatrixAsNumber, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.StringType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.StringAsString, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.ColorType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.ColorAsColor, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.IPointType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.IPointAsString, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.FPointType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.FPointAsString, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.BoolMatrixType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.BoolMatrixAsBool, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.TimeSpanType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.TimeSpanAsString, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.DoubleArrayType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.DoubleArrayAsNumber, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.IntArrayType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.IntArrayAsNumber, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.StringArrayType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.StringArrayAsString, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.PointArrayType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.PointArrayAsNumber, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.ImageType:
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.ImageAsNumber, _resultOnlyName))
					as ITranslateResults;
					break;
				case ResultType.DateTimeType:
				case ResultType.ResultTimestamp:
					// This is sort of a hack to get the format right on read
					// DateTime results don't have a translator per se, but we
					// need to track a Format property in this class for visibility.
					_myCalcType = CalcType.DATE_TIME;
					break;
				case ResultType.ObjectResultType:
				case ResultType.StructValue: case ResultType.Text: case ResultType.ResultLines: case ResultType.Image: case ResultType.Histogram:
				case ResultType.ArrayLine: case ResultType.LongArray: case ResultType.FixedPoints: case ResultType.POLAR: case ResultType.CENTROID:
				case ResultType.Point:
					// Object results also clear the format, since their values are forwarded
					// untranslated.
					_translator = _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", ResultTranslatorInterfaces.OBJECT_TRANSLATOR, _resultOnlyName)) as ITranslateResults;
					_myCalcType = CalcType.OBJECT;
					_format = string.Empty;
					break;
				default:
					throw new InvalidOperationException(string.Format("Unrecognized resultType: {0}", _myType));
			}
			// Only a translator that was found gets the state router, so a missing translator
			// raises no StateChange.
			if (_translator != null)
			{
				_translator.AddCallback(_translatorStateChangeRouter);
			}
		}

		/// <summary>
		/// Builds the key from the kind, a dot and the result-only name; the "as" cast turns a
		/// missing or mismatched entry into null.
		/// </summary>
		private ITranslateResults GetTranslator(ResultTranslatorInterfaces kind)
		{
			return _resultTranslatorCLT.GetInterfaceX(string.Format("{0}.{1}", kind, _resultOnlyName)) as ITranslateResults;
		}

		private void ResultChange(double? dbl)
		{
			// The raw value is cached first, so UpdateValue can replay it later.
			_lastResultValue = dbl;
			if (dbl == null)
			{
				// A null value clears both outputs and falls through to ResultChanged(null), even
				// for date-time results.
				_value = null;
				_dateTimeValue = null;
			}
			else
			{
				var val = (double)dbl;
				if (_myCalcType == CalcType.DATE_TIME)
				{
					_value = val;
					// The double is truncated to a long and decoded with DateTime.FromBinary; only
					// DateTimeResultChanged is sent, and the early return skips ResultChanged.
					_dateTimeValue = DateTime.FromBinary((long)val);
					_callbacks.CallAll(cb => cb.DateTimeResultChanged(_dateTimeValue));
					return;
				}
				else
				{
					// Every non-date value is translated here, so this path needs _translator to
					// be set.
					_value = _translator.Translate(val);
				}
			}

			_callbacks.CallAll(cb => cb.ResultChanged(_value));

		}

		private void OResultChange(object value)
		{
			// Object values are cached and forwarded without translation.
			_lastOResultValue = value;
			_callbacks.CallAll(cb => cb.OResultChanged(value));
		}

		private void _resultRouter_MinChange(object sender)
		{
			// A limit equal to the cached one is ignored; nullable comparison treats null and null
			// as equal, so repeated nulls are skipped too.
			double? min = (sender as IResult).Min;
			if (min == _lastResultPassFailMin)
				return;
			_lastResultPassFailMin = min;
			UpdatePassFailMin();
		}

		private void UpdatePassFailMin()
		{
			// Translates the cached raw limit, so a non-null limit needs a translator.
			_passFailMin = _lastResultPassFailMin != null ? _translator.Translate((double)_lastResultPassFailMin) : (double?)null;
			_callbacks.CallAll(cb => cb.PassFailMinChanged(_passFailMin));
		}

		private void _resultRouter_MaxChange(object sender)
		{
			double? max = (sender as IResult).Max;
			if (max == _lastResultPassFailMax)
				return;
			_lastResultPassFailMax = max;
			UpdatePassFailMax();
		}

		private void UpdatePassFailMax()
		{
			_passFailMax = _lastResultPassFailMax != null ? _translator.Translate((double)_lastResultPassFailMax) : (double?)null;
			_callbacks.CallAll(cb => cb.PassFailMaxChanged(_passFailMax));

		}

		/// <summary>
		/// Re-runs translator selection for the new type, syncs units, format, value and limits,
		/// then announces the translator, which may be null.
		/// </summary>
		private void _resultRouter_TypeChange(object sender)
		{
			var result = sender as IResult;
			if (result == null)
				return;
			_myType = result.ResultType;
			UpdateTranslator();
		}

		private void UpdateTranslator()
		{
			SetTranslator();
			if (_translator != null)
				SyncTranslator(_translator);
			
			_callbacks.CallAll(cb => cb.TranslatorChanged(_translator));
		}

		private void _resultRouter_PassedChange(object sender)
		{
			// Taken from the result as is; the sender must be an IResult.
			_passed = (sender as IResult).Passed;
			_callbacks.CallAll(cb => cb.PassedChanged(_passed));
		}

		private void NameChange(object sender)
		{
			// Events arriving while AddCallback registers are dropped; later ones update the name.
			if (_initializing)
				return;
			var result = sender as IResult;
			if (result == null)
			{
				throw new ArgumentException("TranslatedResult NameChange event received a null argument, expecting and IResult");
			}
			// The new name is used by later translator lookups, but the current translator is not
			// fetched again here.
			_resultOnlyName = result.Name;
			UpdateDisplayName();
		}

		private void IsoChange(object sender)
		{
			var result = sender as IResult;
			// Listeners are notified only when the flag or the reference string differs from the
			// cached pair.
			if (_isIso == result.ISO && _isoReference == result.ISOReference)
				return;

			_isIso = result.ISO;
			_isoReference = result.ISOReference;
			_callbacks.CallAll(cb => cb.IsoChanged(_isIso, _isoReference));
		}

		/// <summary>
		/// Replays the cached raw value through its handler so translation and notification run
		/// again; nothing happens while no value has arrived.
		/// </summary>
		private void UpdateValue()
		{
			if (_myCalcType == CalcType.OBJECT)
			{
				if (_lastOResultValue != null)
				{
					OResultChange(_lastOResultValue);
				}
			}
			else
			{
				if (_lastResultValue != null)
					ResultChange(_lastResultValue);
			}
		}

		/// <summary>
		/// Adds the listener, then registers the router with the result for every listener added,
		/// throwing if registration fails. The initializing flag guards NameChange only during that
		/// registration; the refresh after it pushes the result's current state through the
		/// handlers to all listeners. A callback that is not an ITranslatedResultChange is passed
		/// on as null.
		/// </summary>
		public bool AddCallback(IServerChange callback)
		{
			_initializing = true;
			bool result = _callbacks.AddCallback(callback as ITranslatedResultChange);
			if (!_result.AddCallback(_resultRouter))
			{
				throw new InvalidOperationException("TranslateResult was unable to register for result changes");
			}
			_initializing = false;
			_result.EventRefresh(_resultRouter);

			return result;
		}
		public bool RemoveCallback(IServerChange callback)
		{
			return _callbacks.RemoveCallback(callback as ITranslatedResultChange);
		}
		/// <summary>
		/// Replays cached state to one listener: the value on the channel matching the calc type,
		/// then units, format, display name, ISO, passed and both limits. Callbacks of any other
		/// type are ignored.
		/// </summary>
		public void EventRefresh(IServerChange callback)
		{
			var tr = callback as ITranslatedResultChange;
			if (tr == null)
				return;
			if (_myCalcType == CalcType.DATE_TIME)
			{
				tr.DateTimeResultChanged(_dateTimeValue);
			}
			else if (_myCalcType == CalcType.OBJECT)
			{
				tr.OResultChanged(_lastOResultValue);
			}
			else
			{
				tr.ResultChanged(_value);
			}
			tr.UnitsChanged(_units);
			tr.FormatChanged(_format);
			tr.DisplayNameChanged(_displayName);
			tr.IsoChanged(_isIso, _isoReference);
			tr.PassedChanged(_passed);
			tr.PassFailMinChanged(_passFailMin);
			tr.PassFailMaxChanged(_passFailMax);
		}

		/// <summary>
		/// Protected so derived classes can notify the same listeners.
		/// </summary>
		protected ServerChangeCollection<ITranslatedResultChange> _callbacks = new ServerChangeCollection<ITranslatedResultChange>();

		public ITranslateResults Translator
		{
			get { return _translator; }
		}

		public IResult Result
		{
			get
			{
				return _result;
			}
		}

		public double? Value
		{
			get { return _value; }
		}

		public object OValue
		{
			// Read live from the result, not from the value cached by OResultChange.
			get { return _result.OValue; }
		}

		public ResultType ResultType
		{
			get { return _result.ResultType; }
		}

		/// <summary>
		/// Missing keys leave current values in place. Format goes through its setter, which
		/// coerces, notifies and may set the manual flag, so the stored flag is applied afterwards
		/// to override it. Translator state is applied only when the translator implements
		/// IPersistent.
		/// </summary>
		public void SetState(IPersistentStateDictionary nodes)
		{
			if (nodes.ContainsKey("Format"))
			{
				Format = nodes["Format"] as string;
			}
			if (nodes.ContainsKey("FormatManuallyChanged"))
			{
				// A stored value that is not a bool makes this cast throw.
				_formatManuallyChanged = (bool)nodes["FormatManuallyChanged"];
			}
			if (nodes.ContainsKey("Translator"))
			{
				//Persistent is not part of ITranslateResult interface, so don't  fail TR if this translator doesn't support it
				var translatorPersistence = _translator as IPersistent;
				if (translatorPersistence != null)
				{
					translatorPersistence.SetState(nodes["Translator"] as IPersistentStateDictionary);
				}
			}
		}

		/// <summary>
		/// Translator state is nested under "Translator" only when the translator is IPersistent
		/// and returns a dictionary, so SetState may find that key missing.
		/// </summary>
		public IPersistentStateDictionary GetState()
		{
			var nodes = new PersistentStateDictionary();

			nodes.Add("Format", _format);
			nodes.Add("FormatManuallyChanged", _formatManuallyChanged);
			//Persistent is not part of ITranslateResults interface, so don't  fail TR if this translator doesn't support it
			if ((_translator as IPersistent)?.GetState() is IPersistentStateDictionary translatorState)
			{
				nodes.Add("Translator", translatorState);
			}

			return nodes;
		}
	}
}
