/*
 * Turns the one-dimensional cursor scan line that the result engine publishes into a plotted
 * profile of fluence against position, with optional Gauss, beam width, tophat and caliper
 * overlays, plus zoom and pan state for the visible window. Enable fetches the axis indicator,
 * cursor, translators and result objects and subscribes to them, and Disable unsubscribes and
 * drops them. The profile is rebuilt when a new Cursor1D result arrives or a length or fluence
 * translator changes state. Each rebuild runs TranslateScanLine, then UpdateRange, then notifies
 * every registered IBeamProfileChange. Zoom, pan and the show flags are kept across sessions
 * through GetState and SetState.
 */
using System;
using System.Linq;
using System.Windows;
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.BeamProfile;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamProfile
{
    /// <summary>
    /// Holds one profile, either the X or the Y cut, chosen at construction. The arrays it exposes
    /// are replaced or rewritten in place on each rebuild, so callers should read them inside a
    /// ProfileChanged notification rather than keep them.
    /// </summary>
    public class BeamProfile : IBeamProfile, ISupportServerChange, IPersistent
    {
        /// <summary>
        /// Converts raw sample values to fluence for the Y axis; it also supplies MinY, MaxY,
        /// TophatClip and the power units and format.
        /// </summary>
        private IPETranslator _fluenceTranslator;
        private TranslatedResultStateChangeRouter _fluenceTranslatorStateChangeRouter;
        private TranslatedResultStateChangeRouter _lengthTranslatorStateChangeRouter;
        private ITranslateResults _lengthTranslator;
        private ITranslateResults _xCoordTranslator;
        private ITranslateResults _yCoordTranslator;
        private bool _showGaussFit;
        private bool _showBeamWidth = true;
        private bool _showTophat;
        private bool _showCaliper;
        private double _zoom;
        private ISupportServerChange _axisIndicator;
        private AxisChangeRouter _axisRouter;
        private ICoreLogicTrunk _trunk;
        private IScanLine _profileScanLine;
        /// <summary>
        /// One entry per scan sample after translation: X is a position in length units and Y is
        /// fluence. Its order is chosen so that the first entry holds the lowest X.
        /// </summary>
        private Point[] _profileData;
        /// <summary>
        /// Raw scan-line positions in scan order, parallel to the samples. BeamCentroid measures
        /// native distances along the line from these.
        /// </summary>
        private Point[] _profilePoints;
        private ILineCollection _profileLineCollection;
        /// <summary>
        /// Selects the X mapping in TranslateScanLine. True uses absolute coordinates; false uses
        /// signed distance from the cursor center.
        /// </summary>
        private bool _onAxis = true;
        private bool _isProfileXM = true;
        /// <summary>
        /// Set from the scan-line slope. It picks the X or Y coordinate translator and whether
        /// samples are stored reversed.
        /// </summary>
        private bool _isSlopeHorizontal = true;
        /// <summary>
        /// Pan is the fraction (0 to 1) of the full X range where the centre of the visible window
        /// sits; 0.5 is the middle.
        /// </summary>
        private double _pan = 0.5;
        /// <summary>
        /// The range defaults to -1..1 until UpdateRange sees a non-empty profile.
        /// </summary>
        private double _minX = -1;
        private double _maxX = 1;
        /// <summary>
        /// Starts at double.MinValue and is replaced by the minimum results on each Cursor1D
        /// update, then capped at zero.
        /// </summary>
        private double _minY = double.MinValue;
        private double _beamWidth;
        private double _beamCentroidX;
        private double _beamCentroidY;
        private Point[] _gaussData;
        private Point[] _gaussPoints;
        private double _tophatClip;
        private ISupportGetInterfaceX _resultTranslator;
        private IResult _beamWidthResult;
        private IResult _beamCentroid1DXResult;
        private IResult _beamCentroid1DYResult;
        private IResult _peak1DXResult;
        private IResult _peak1DYResult;
        private IResult _min1DXResult;
        private IResult _min1DYResult;
        private ResultChangeRouter _cursor1DRouter;
        private IResult _cursor1DResult;
        private IResult _gauss1DResult;
        private IResult _tophatClipResult;
        private ISupportServerChange _cursor;
        private CursorChangeRouter _cursorRouter;
        private Point _cursorCenter;
        private IScanLine _gaussScanLine;
        private ISupportGetInterfaceX _resultEngine;
        /// <summary>
        /// A fresh Guid per instance, returned by UniqueKey.
        /// </summary>
        private string _uniqueKey = Guid.NewGuid().ToString();
        private readonly ServerChangeCollection<IBeamProfileChange> _callbacks = new ServerChangeCollection<IBeamProfileChange>();
        /// <summary>
        /// These names get an X or Y suffix in the constructor, so the same class reads the results
        /// that match its orientation.
        /// </summary>
        private string _beamWidthResultName = ResultEngineInterfaces.RESULT + ".";
        private string _cursor1DResultName = ResultEngineInterfaces.RESULT + ".CursorData1D";
        private string _gauss1DResultName = ResultEngineInterfaces.RESULT + ".";
        private string _tophatClipResultName = ResultEngineInterfaces.RESULT + ".";
        /// <summary>
        /// One shared router registered on every result that is only read by polling its Value; no
        /// handler is attached to it here. The registration keeps those results subscribed while
        /// enabled.
        /// </summary>
        private ResultChangeRouter _dummyRouter = new ResultChangeRouter();
        /// <summary>
        /// Serializes Enable and Disable so that a subscribe and an unsubscribe cannot interleave.
        /// </summary>
        private object _enabledLock = new object();

        /// <summary>
        /// Only the result engine is fetched here. Everything else waits for Enable, so a new
        /// instance notifies no one until it is enabled. isProfileXM fixes the orientation for the
        /// life of the object, because the result names are built from it once.
        /// </summary>
        public BeamProfile(ICoreLogicTrunk trunk, bool isProfileXM = true)
        {
            if (trunk == null)
            {
                throw new ArgumentException("Expecting and ISupportGetInterfaceX here, particularly the Result Engine");
            }
            _trunk = trunk;
            // Both the trunk check and this lookup throw right away, so a constructed instance
            // always has a non-null _resultEngine. ShowGaussFit and SetState rely on this even
            // before Enable.
            _resultEngine = _trunk.GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;
            if (_resultEngine == null)
            {
                throw new InvalidOperationException("BeamProfile was unable to get the ResultEngine from the trunk");
            }

            _isProfileXM = isProfileXM;
            _beamWidthResultName += _isProfileXM ? "BeamWidthX" : "BeamWidthY";
            _gauss1DResultName += _isProfileXM ? "GaussData1DX" : "GaussData1DY";
            _tophatClipResultName += _isProfileXM ? "TopHatClip1DX" : "TopHatClip1DY";
        }

        #region ENABLE - DISABLE
        /// <summary>
        /// _axisIndicator doubles as the enabled marker, so a second Enable returns without
        /// registering twice. Each missing interface throws InvalidOperationException. Anything
        /// fetched before the throw stays assigned, and Disable's null checks release it.
        /// </summary>
        public void Enable()
        {
            lock (_enabledLock)
            {
                if (_axisIndicator != null)
                {
                    return;
                }

                _axisIndicator = _resultEngine.GetInterfaceX(ResultEngineInterfaces.OFF_AXIS_INDICATOR.ToString()) as ISupportServerChange;
                if (_axisIndicator == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the AxisIndicator from the ResultEngine");
                }
                _axisRouter = new AxisChangeRouter();
                // The router is registered with the server before the handler is attached. No
                // event is lost, because the EventRefresh calls at the end push the current state
                // once every field is set.
                if (!_axisIndicator.AddCallback(_axisRouter))
                {
                    throw new InvalidOperationException("BeamProfile was unable to register for Axis change events");
                }
                _axisRouter.AxisChange += AxisChanged;

                _resultTranslator = _trunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as ISupportGetInterfaceX;
                if (_resultTranslator == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the ResultTranslator from the trunk");
                }

                _fluenceTranslator = _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.FLUENCE_TRANSLATOR.ToString()) as IPETranslator;
                if (_fluenceTranslator == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the Fluence translator from the ResultTranslator");
                }
                // The fluence translator applies the energy multiplier for this view.
                _fluenceTranslator.ApplyEnergyMultiplier = true;
                _fluenceTranslatorStateChangeRouter = new TranslatedResultStateChangeRouter();
                _fluenceTranslatorStateChangeRouter.StateChange += _fluenceTranslatorStateChangeRouter_StateChange;
                (_fluenceTranslator as ISupportServerChange).AddCallback(_fluenceTranslatorStateChangeRouter);

                _lengthTranslator = _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.LENGTH_TRANSLATOR.ToString()) as ITranslateResults;
                if (_lengthTranslator == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the Length translator from the ResultTranslator");
                }
                _lengthTranslatorStateChangeRouter = new TranslatedResultStateChangeRouter();
                _lengthTranslatorStateChangeRouter.StateChange += _lengthTranslatorStateChangeRouter_StateChange;
                _lengthTranslator.AddCallback(_lengthTranslatorStateChangeRouter);

                _xCoordTranslator = _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.XCOORD_TRANSLATOR.ToString()) as ITranslateResults;
                if (_xCoordTranslator == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the X Coordinate translator from the ResultTranslator");
                }

                _yCoordTranslator = _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString()) as ITranslateResults;
                if (_yCoordTranslator == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the Y Coordinate translator from the ResultTranslator");
                }


                _cursor = _resultEngine.GetInterfaceX(ResultEngineInterfaces.CURSOR.ToString()) as ISupportServerChange;
                if (_cursor == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the Cursor from the ResultEngine");
                }
                _cursorRouter = new CursorChangeRouter();
                if (!_cursor.AddCallback(_cursorRouter))
                {
                    throw new InvalidOperationException("BeamProfile was unable to register for Cursor change events");
                }
                _cursorRouter.CursorPositionChange += CursorPositionChanged;

                // The Cursor1D result is the one feed that drives profile rebuilds; its router
                // runs Cursor1DOResultChanged.
                _cursor1DRouter = new ResultChangeRouter();
                _cursor1DRouter.OResultChange += Cursor1DOResultChanged;
                _cursor1DResult = _resultEngine.GetInterfaceX(_cursor1DResultName) as IResult;
                if (_cursor1DResult == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the result Cursor 1D " + (_isProfileXM ? "X" : "Y"));
                }
                if (!_cursor1DResult.AddCallback(_cursor1DRouter))
                {
                    throw new InvalidOperationException("BeamProfile was unable to register for CURSOR X or Y Data change events");
                }

                // BeamWidth, centroid, peak, min and tophat results are only read when a Cursor1D
                // update arrives, so they get the shared dummy router rather than their own
                // handlers.
                _beamWidthResult = _resultEngine.GetInterfaceX(_beamWidthResultName) as IResult;
                if (_beamWidthResult == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the result BeamWidth " + (_isProfileXM ? "X" : "Y"));
                }
                _beamWidthResult.AddCallback(_dummyRouter);

                _beamCentroid1DXResult = _resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT + ".centroid1DX") as IResult;
                if (_beamCentroid1DXResult == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the translated result Centroid 1D X");
                }
                _beamCentroid1DXResult.AddCallback(_dummyRouter);


                _beamCentroid1DYResult = _resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT + ".centroid1DY") as IResult;
                if (_beamCentroid1DYResult == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the result Centroid 1D Y");
                }
                _beamCentroid1DYResult.AddCallback(_dummyRouter);

                _peak1DXResult = _resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT + ".Peak1DX") as IResult;
                if (_peak1DXResult == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the result Peak 1D X");
                }
                _peak1DXResult.AddCallback(_dummyRouter);

                _peak1DYResult = _resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT + ".Peak1DY") as IResult;
                if (_peak1DYResult == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the result Peak 1D Y");
                }
                _peak1DYResult.AddCallback(_dummyRouter);

                _min1DXResult = _resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT + ".Min1DX") as IResult;
                if (_min1DXResult == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the result Min 1D " + (_isProfileXM ? "X" : "Y"));
                }
                _min1DXResult.AddCallback(_dummyRouter);

                _min1DYResult = _resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT + ".Min1DY") as IResult;
                if (_min1DYResult == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the result Min 1D Y");
                }
                _min1DYResult.AddCallback(_dummyRouter);

                _tophatClipResult = _resultEngine.GetInterfaceX(_tophatClipResultName) as IResult;
                if (_tophatClipResult == null)
                {
                    throw new InvalidOperationException("BeamProfile was unable to get the result Tophat 1D " + (_isProfileXM ? "X" : "Y"));
                }
                _tophatClipResult.AddCallback(_dummyRouter);

                // When ShowGaussFit was switched on while disabled, the setter has already fetched
                // and registered the Gauss result, and the null check keeps it from being
                // registered twice.
                if (_showGaussFit && _gauss1DResult == null)
                {
                    _gauss1DResult = _resultEngine.GetInterfaceX(_gauss1DResultName) as IResult;
                    if (_gauss1DResult == null)
                    {
                        throw new InvalidOperationException("BeamProfile was unable to get the result Gauss 1D X");
                    }
                    _gauss1DResult.AddCallback(_dummyRouter);
                }

                // These refreshes replay current state through the routers. The cursor refresh
                // comes before the Cursor1D refresh, so _cursorCenter is set before the first
                // profile translation uses it for off-axis distances.
                _axisIndicator.EventRefresh(_axisRouter);
                (_fluenceTranslator as ISupportServerChange).EventRefresh(_fluenceTranslatorStateChangeRouter);
                _lengthTranslator.EventRefresh(_lengthTranslatorStateChangeRouter);
                _cursor.EventRefresh(_cursorRouter);
                _cursor1DResult.EventRefresh(_cursor1DRouter);
            }
        }

        /// <summary>
        /// Every release is null-checked, so Disable is safe after a partial Enable, a repeated
        /// Disable, or with no prior Enable. _profileData, the range and the show flags are left as
        /// they are. If ShowGaussFit is still true, the next Enable fetches the Gauss result again
        /// because _gauss1DResult is null.
        /// </summary>
        public virtual void Disable()
        {
            lock (_enabledLock)
            {
                if (_axisIndicator != null)
                {
                    _axisIndicator.RemoveCallback(_axisRouter);
                }
                _axisIndicator = null;
                _axisRouter = null;
                if (_fluenceTranslator != null)
                {
                    (_fluenceTranslator as ISupportServerChange).RemoveCallback(_fluenceTranslatorStateChangeRouter);
                }
                _fluenceTranslator = null;
                _fluenceTranslatorStateChangeRouter = null;
                if (_lengthTranslator != null)
                {
                    _lengthTranslator.RemoveCallback(_lengthTranslatorStateChangeRouter);
                }
                _lengthTranslator = null;
                _lengthTranslatorStateChangeRouter = null;
                _xCoordTranslator = null;
                _yCoordTranslator = null;
                if (_cursor != null)
                {
                    _cursor.RemoveCallback(_cursorRouter);
                }
                _cursorRouter = null;
                _cursor = null;
                if (_cursor1DResult != null)
                {
                    _cursor1DResult.RemoveCallback(_cursor1DRouter);
                }
                _cursor1DRouter = null;
                _cursor1DResult = null;
                _profileScanLine = null;
                if (_beamWidthResult != null)
                {
                    _beamWidthResult.RemoveCallback(_dummyRouter);
                }
                _beamWidthResult = null;
                if (_beamCentroid1DXResult != null)
                {
                    _beamCentroid1DXResult.RemoveCallback(_dummyRouter);
                }
                _beamCentroid1DXResult = null;
                if (_beamCentroid1DYResult != null)
                {
                    _beamCentroid1DYResult.RemoveCallback(_dummyRouter);
                }
                _beamCentroid1DYResult = null;
                if (_peak1DXResult != null)
                {
                    _peak1DXResult.RemoveCallback(_dummyRouter);
                }
                _peak1DXResult = null;
                if (_peak1DYResult != null)
                {
                    _peak1DYResult.RemoveCallback(_dummyRouter);
                }
                _peak1DYResult = null;
                if (_min1DXResult != null)
                {
                    _min1DXResult.RemoveCallback(_dummyRouter);
                }
                _min1DXResult = null;
                if (_min1DYResult != null)
                {
                    _min1DYResult.RemoveCallback(_dummyRouter);
                }
                _min1DYResult = null;
                if (_gauss1DResult != null)
                {
                    _gauss1DResult.RemoveCallback(_dummyRouter);
                }
                _gauss1DResult = null;
                _gaussScanLine = null;
                if (_tophatClipResult != null)
                {
                    _tophatClipResult.RemoveCallback(_dummyRouter);
                }
                _tophatClipResult = null;
            }
        }
        #endregion

        #region EVENT HANDLERS
        /// <summary>
        /// A length-unit change alters every X value, so both the profile and the Gauss line are
        /// translated again from their scan lines before the range is recomputed and listeners are
        /// told.
        /// </summary>
        private void _lengthTranslatorStateChangeRouter_StateChange(object sender)
        {
            TranslateScanLine(_profileScanLine, ref _profileData, ref _profilePoints);
            TranslateScanLine(_gaussScanLine, ref _gaussData, ref _gaussPoints);
            UpdateRange();
            _callbacks.CallAll(cb => { cb.LengthStateChanged(this); });
        }

        /// <summary>
        /// A fluence-unit change only alters Y values, but the same full rebuild runs so that the
        /// profile and Gauss data stay in the same units.
        /// </summary>
        private void _fluenceTranslatorStateChangeRouter_StateChange(object sender)
        {
            TranslateScanLine(_profileScanLine, ref _profileData, ref _profilePoints);
            TranslateScanLine(_gaussScanLine, ref _gaussData, ref _gaussPoints);
            UpdateRange();
            _callbacks.CallAll(cb => { cb.PowerStateChanged(this); });
        }

        #endregion

        #region PROPERTIES
        public bool IsProfileXM
        {
            get { return _isProfileXM; }
        }
        public Point[] ProfileData
        {
            get { return _profileData;  }
        }
        public Point[] GaussData
        {
            get { return _gaussData; }
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Fills data with translated samples and points with raw positions from one scan line. A
        /// null line yields an empty data array and leaves points alone. The arrays are reallocated
        /// only when the sample count changes; otherwise the entries are overwritten in place. If
        /// the needed translators are gone (after Disable), the method returns after any resize and
        /// leaves the contents unchanged.
        /// </summary>
        private void TranslateScanLine(IScanLine scanLine, ref Point[] data, ref Point[] points)
        {
            if (scanLine == null)
            {
                data = new Point[0];
                return;
            }

            // The scan line is a cursor with Reset/Advance state, so it is locked while being
            // walked from its first sample.
            lock(scanLine)
            {
                scanLine.Reset();
            int sampleCount = scanLine.Count;
            if (data == null || data.Length != sampleCount)
            {
                data = new Point[sampleCount];
                points = new Point[sampleCount];
            }

            int index;
            double nativeLength = 0;
            var powerTranslator = _fluenceTranslator;
            if (powerTranslator == null)
            {
                return;
            }

            // On axis, X is the absolute coordinate along the dominant direction of the line. A
            // shallow line uses X through the X translator; a steep line uses Y through the Y
            // translator.
            if (_onAxis)
            {
                var xTranslator = _isSlopeHorizontal ? _xCoordTranslator : _yCoordTranslator;
                if (xTranslator == null)
                {
                    return;
                }

                for (int i = 0; i < sampleCount; i++)
                {
                    // For a steep line the samples are written from the end of the array
                    // backwards, so X still runs in the reverse order of the scan. UpdateRange
                    // relies on this, because it takes the range from the first and last entries.
                    index = (_isSlopeHorizontal) ? i : sampleCount - 1 - i;
                    nativeLength = (_isSlopeHorizontal) ? scanLine.CurrentPoint.X : scanLine.CurrentPoint.Y;

                    data[index].X = xTranslator.Translate(nativeLength);
                    data[index].Y = powerTranslator.Translate(scanLine.Value);

                    points[i] = scanLine.CurrentPoint;
                    scanLine.Advance();
                }
            }
            else
            {
                // Off axis, X is the distance from the cursor center, signed so that it runs from
                // negative through zero to positive.
                var translator = _lengthTranslator;
                if (translator == null)
                {
                    return;
                }

                // The sign rule: a sample is negated while its distance is smaller than the
                // previous one. Because oldLength starts at MaxValue, the first sample is always
                // negated. Distances 3,2,1,0,1,2 become -3,-2,-1,-0,1,2.
                double oldLength = Double.MaxValue;
                for (int i = 0; i < sampleCount; i++)
                {
                    index = i;
                    double dist = CalcDistance(_cursorCenter, scanLine.CurrentPoint);
                    nativeLength = translator.Translate(dist);

                    double lastLength = nativeLength;
                    if (oldLength > nativeLength)
                    {
                        nativeLength = -nativeLength;
                    }
                    oldLength = lastLength;

                    data[index].X = nativeLength;
                    data[i].Y = powerTranslator.Translate(scanLine.Value);

                    points[i] = scanLine.CurrentPoint;
                    scanLine.Advance();
                }
            }
        }
        }

        /// <summary>
        /// Euclidean distance in native coordinates, before any unit translation.
        /// </summary>
        private double CalcDistance(Point p1, Point p2)
        {
            return (Math.Sqrt(Math.Pow((p1.X - p2.X), 2) + Math.Pow((p1.Y - p2.Y), 2)));
        }

        /// <summary>
        /// Takes the range from the first and last entries rather than scanning for extremes, which
        /// relies on the ordering that TranslateScanLine produces. Null or empty data keeps the
        /// previous range. Listeners are notified only when an end actually moves.
        /// </summary>
        private void UpdateRange()
        {
            if (_profileData == null)
            {
                return;
            }
            int sampleCount = _profileData.Length;

            if (sampleCount == 0)
            {
                return;
            }

            double minX = _profileData[0].X;
            double maxX = _profileData[sampleCount - 1].X;

            if (_minX != minX || _maxX != maxX)
            {
                _minX = minX;
                _maxX = maxX;
                _callbacks.CallAll(cb => { cb.RangeChanged(this); });
                _callbacks.CallAll(cb => { cb.VisibleRangeChanged(this); });
            }
        }
        #endregion

        #region IBeamProfile
        public double MinX
        {
            get { return _minX; }
        }
        public double MaxX
        {
            get { return _maxX; }
        }
        /// <summary>
        /// The largest Int32 value is passed through the fluence translator to give the top of the
        /// Y axis in current units.
        /// </summary>
        public double MaxY
        {
            get { return _fluenceTranslator == null ? 0 : _fluenceTranslator.Translate(Int32.MaxValue); }
        }
        /// <summary>
        /// Capped at zero first, so the Y axis always includes the zero baseline. Before any
        /// minimum result is read, _minY is still double.MinValue.
        /// </summary>
        public double MinY
        {
            get { return _fluenceTranslator == null ? 0 : _fluenceTranslator.Translate(Math.Min(_minY, 0.0)); }
        }
        public double BeamWidth
        {
            get { return _lengthTranslator == null ? 0 : _lengthTranslator.Translate(_beamWidth); }
        }
        /// <summary>
        /// The centroid result is rounded to a sample index into _profilePoints. For example, 12.4
        /// gives 12; with points[0]=(10,5) and points[12]=(13,9), the native distance is 5, which
        /// is translated and added to the first X. An index outside the points array gives 0.
        /// </summary>
        public double BeamCentroid
        {
            get
            {
                if (_profileData == null || _profileData.Length == 0 || _lengthTranslator == null)
                {
                    return 0;
                }
                int centroidIndex;
                if (_isProfileXM)
                {
                    centroidIndex = (int)Math.Round(_beamCentroidX);
                }
                else
                {
                    centroidIndex = (int)Math.Round(_beamCentroidY);
                }
                if (centroidIndex >= _profilePoints.Length || centroidIndex < 0)
                {
                    return 0;
                }
                return _profileData[0].X + _lengthTranslator.Translate(CalcDistance(_profilePoints[0], _profilePoints[centroidIndex]));
            }
        }
        public double TophatClip
        {
            // Without a fluence translator, the raw result value is returned untranslated.
            get { return _fluenceTranslator == null ? _tophatClip : _fluenceTranslator.Translate(_tophatClip); }
        }
        public string LengthUnits
        {
            get { return _lengthTranslator == null ? "" : _lengthTranslator.Units; }
        }
        public string PowerUnits
        {
            get { return _fluenceTranslator == null ? "" : _fluenceTranslator.Units; }
        }
        /// <summary>
        /// Turning the fit on fetches and registers the Gauss result right away, using the engine
        /// obtained in the constructor, so it works while disabled; a missing result throws.
        /// Turning it off unregisters the result and clears the Gauss scan line, so the next
        /// rebuild yields empty GaussData.
        /// </summary>
        public bool ShowGaussFit
        {
            get { return _showGaussFit; }
            set
            {
                if (_showGaussFit == value) return;
                _showGaussFit = value;
                if (_showGaussFit)
                {
                    _gauss1DResult = _resultEngine.GetInterfaceX(_gauss1DResultName) as IResult;
                    if (_gauss1DResult == null)
                    {
                        throw new InvalidOperationException("BeamProfile was unable to get the translated result Gauss 1D X");
                    }
                    _gauss1DResult.AddCallback(_dummyRouter);
                }
                else
                {
                    if (_gauss1DResult != null)
                    {
                        _gauss1DResult.RemoveCallback(_dummyRouter);
                    }
                    _gauss1DResult = null;
                    _gaussScanLine = null;
                }
                _callbacks.CallAll(cb => { cb.ShowGaussFitChanged(_showGaussFit); });
            }
        }
        public bool ShowBeamWidth
        {
            get { return _showBeamWidth; }
            set
            {
                if (_showBeamWidth == value) return;
                _showBeamWidth = value;
                _callbacks.CallAll(cb => { cb.ShowBeamWidthChanged(_showBeamWidth); });
            }
        }
        public bool ShowTophat
        {
            get { return _showTophat; }
            set
            {
                if (_showTophat == value) return;
                _showTophat = value;
                _callbacks.CallAll(cb => { cb.ShowTophatChanged(_showTophat); });
            }
        }
        public bool ShowCaliper
        {
            get { return _showCaliper; }
            set
            {
                if (_showCaliper == value) return;
                _showCaliper = value;
                _callbacks.CallAll(cb => { cb.ShowCaliperChanged(_showCaliper); });
            }
        }
        /// <summary>
        /// Zoom is an exponent of 1.5 clamped to 0..20; 0 shows the full range. The early-return
        /// check compares the unclamped value.
        /// </summary>
        public double Zoom
        {
            get { return _zoom; }
            set
            {
                if (_zoom == value) return;
                _zoom = Math.Max(value, 0.0);
                _zoom = Math.Min(_zoom, 20);
                _callbacks.CallAll(cb => { cb.VisibleRangeChanged(this); });
            }
        }
        /// <summary>
        /// Clamped to 0..1. Listeners get VisibleRangeChanged, not RangeChanged, because the data
        /// range is unchanged.
        /// </summary>
        public double Pan
        {
            get { return _pan; }
            set
            {
                if (_pan == value) return;
                value = Math.Max(value, 0.0);
                value = Math.Min(value, 1.0);
                _pan = value;
                _callbacks.CallAll(cb => { cb.VisibleRangeChanged(this); });
            }
        }

        /// <summary>
        /// The window is centred at _minX + Pan*FullRange. With range -1..1, Pan 0.5 and Zoom 2,
        /// VisibleRange is 2/2.25 ≈ 0.889, so the window is about -0.444..0.444.
        /// </summary>
        public double VisibleMinX
        {
            get { return _minX + (Pan * FullRange) - (VisibleRange / 2.0); }
        }
        public double VisibleMaxX
        {
            get { return VisibleMinX + VisibleRange; }
        }
        /// <summary>
        /// Inverse of VisibleMinX/VisibleMaxX: Zoom = log base 1.5 of FullRange/(max-min), and Pan
        /// puts the centre in place. Setting -0.5..0.5 on a -1..1 range gives ratio 2, Zoom ≈ 1.71
        /// and Pan 0.5. A reversed range fails the zoom &gt; 0 test and changes nothing. A window
        /// wider than the data gives a negative log, which Zoom clamps to 0.
        /// </summary>
        public void SetVisibleMinMaxX(double min, double max)
        {
            var visibleRange = max - min;
            var zoom = FullRange / visibleRange;
            if (zoom > 0)
            {
                Zoom = (Math.Log(zoom) / Math.Log(1.5));
                double center = min + (visibleRange / 2.0);
                Pan = (center - _minX) / FullRange;
            }
        }
        /// <summary>
        /// Spans from the first to the last X, as set by UpdateRange.
        /// </summary>
        private double FullRange
        {
            get { return _maxX - _minX; }
        }
        public double VisibleRange
        {
            get 
            {
                var zoom = Math.Pow(1.5, _zoom);
                return FullRange / (zoom);
            }
        }

        /// <summary>
        /// Moves the window right by a tenth of its width, as a fraction of the full range. If the
        /// step overshoots, Pan is set so that VisibleMaxX equals _maxX exactly: _minX + (FullRange
        /// - VisibleRange/2) + VisibleRange/2 = _maxX.
        /// </summary>
        public void PanRight()
        {
            Pan += ((VisibleRange * 0.1) / FullRange);
            if (VisibleMaxX > _maxX)
            {
                //Trimming to an end
                Pan = (FullRange - (VisibleRange / 2.0)) / FullRange;
            }
        }

        /// <summary>
        /// Mirror of PanRight. The trim makes VisibleMinX equal _minX, because Pan*FullRange then
        /// equals VisibleRange/2.
        /// </summary>
        public void PanLeft()
        {
            Pan -= ((VisibleRange * 0.1) / FullRange);
            if (VisibleMinX < _minX)
            {
                //Trim to other end
                Pan = (VisibleRange / 2.0) / FullRange;
            }
        }
        #endregion

        #region ISupportServerChange
        /// <summary>
        /// Callbacks that do not implement IBeamProfileChange are passed on as null by the cast.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IBeamProfileChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IBeamProfileChange);
        }

        /// <summary>
        /// Replays the full current state to one callback: show flags first, then range, profile
        /// data and units. A listener that registers late can build its view from this single call.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            var cb = callback as IBeamProfileChange;
            if (cb == null) return;

            cb.OnAxisChanged(_onAxis);
            cb.ShowTophatChanged(_showTophat);
            cb.ShowBeamWidthChanged(_showBeamWidth);
            cb.ShowGaussFitChanged(_showGaussFit);
            cb.ShowCaliperChanged(_showCaliper);

            cb.RangeChanged(this);
            cb.VisibleRangeChanged(this);
            cb.ProfileChanged();
            cb.PowerStateChanged(this);
            cb.LengthStateChanged(this);
        }

        public string UniqueKey
        {
            get { return _uniqueKey; }
        }

        #endregion

        #region Global Callback Handlers

        /// <summary>
        /// Only stores the mode and notifies. The profile arrays keep their current mapping until
        /// the next Cursor1D update or translator state change runs TranslateScanLine.
        /// </summary>
        void AxisChanged(bool onAxis)
        {
            _onAxis = onAxis;
            _callbacks.CallAll(cb => { cb.OnAxisChanged(_onAxis); });
        }

        /// <summary>
        /// The event arguments are ignored; the center is read from the cursor object. It becomes
        /// the origin for off-axis distances.
        /// </summary>
        void CursorPositionChanged(Point p, double angle)
        {
            var cursor = _cursor as ICursor;
            if (cursor == null)
            {
                return;
            }
            _cursorCenter = cursor.Center;
        }

        /// <summary>
        /// Rebuilds everything from a new Cursor1D result. A value that is not a line collection
        /// clears both scan lines and still sends ProfileChanged, while the previous data arrays
        /// stay as they are.
        /// </summary>
        void Cursor1DOResultChanged(object oResult)
        {
            _profileLineCollection = oResult as ILineCollection;
            if (_profileLineCollection == null)
            {
                _profileScanLine = null;
                _gaussScanLine = null;
                ProfileChanged_CallAll();
                return;
            }

            // Only the first line of the collection is used as the profile.
            _profileLineCollection.Direction = _isProfileXM ? Orientation.Horizontal : Orientation.Vertical;
            _profileScanLine = (IScanLine)_profileLineCollection.Lines[0];
            // Shallow when |dy/dx| < 1. A vertical line divides by zero and gets infinity, so it
            // counts as steep; a zero-length line gives NaN, which also fails the test.
            _isSlopeHorizontal = Math.Abs((_profileScanLine.End.Y - _profileScanLine.Start.Y) / (_profileScanLine.End.X - _profileScanLine.Start.X)) < 1.0;

            // The scalar results are sampled here, once per profile update, so BeamWidth,
            // TophatClip and BeamCentroid describe the same moment as the profile data. A missing
            // result reads as 0.
            _beamWidth = _beamWidthResult?.Value ?? 0;
            _tophatClip = _tophatClipResult?.Value ?? 0;
            _beamCentroidX = _beamCentroid1DXResult?.Value ?? 0;
            _beamCentroidY = _beamCentroid1DYResult?.Value ?? 0;

            var doubleValMinX = _min1DXResult?.Value;
            var doubleValMinY = _min1DYResult?.Value;
            if (doubleValMinX != null)
            {
                _minY = doubleValMinX.Value;
            }
            if (doubleValMinY != null)
            {
                _minY = doubleValMinY.Value;
            }
            // Capped so that the Y axis always reaches at least zero.
            _minY = Math.Min(_minY, 0);

            TranslateScanLine(_profileScanLine, ref _profileData, ref _profilePoints);

            // The Gauss line is only fetched while the fit is shown. It keeps its own points
            // array, so the profile positions in _profilePoints are left as they are.
            if (_gauss1DResult != null)
            {
                _gaussScanLine = _gauss1DResult.OValue as IScanLine;
                TranslateScanLine(_gaussScanLine, ref _gaussData, ref _gaussPoints);
            }

            // The range is updated before ProfileChanged, so listeners redraw against the new MinX
            // and MaxX.
            UpdateRange();
            ProfileChanged_CallAll();
        }

        /// <summary>
        /// Each listener gets ProfileChanged and then TopHatChanged, because the tophat clip is
        /// refreshed together with the profile.
        /// </summary>
        void ProfileChanged_CallAll()
        {
            _callbacks.CallAll(cb => { cb.ProfileChanged(); cb.TopHatChanged(); });
        }
        #endregion //Global Callback Handlers

        #region IPersistent
        /// <summary>
        /// Only view settings are saved; pan and zoom use the V2 keys.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary
            {
                { BeamProfileStateNames.SHOW_GAUSS_FIT.ToString(), _showGaussFit },
                { BeamProfileStateNames.SHOW_BEAM_WIDTH.ToString(), _showBeamWidth },
                { BeamProfileStateNames.SHOW_TOPHAT.ToString(), _showTophat },
                { BeamProfileStateNames.SHOW_CALIPER.ToString(), _showCaliper },
                { BeamProfileStateNames.PAN_V2.ToString(), _pan },
                { BeamProfileStateNames.ZOOM_V2.ToString(), _zoom }
            };
        }

        /// <summary>
        /// May run before Enable, so it fetches the result translator itself if needed. Each entry
        /// is applied inside its own empty catch, so a value of the wrong type skips only that
        /// setting. Where a legacy key and a current key both exist, the one applied later wins:
        /// the current key for the Gauss fit, the legacy key for beam width and tophat.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (_resultTranslator == null)
            {
                _resultTranslator =
                    _trunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as ISupportGetInterfaceX;
            }

            //Handle the x/y legacy configurations here
            if (nodes.ContainsKey("SHOWXGAUSSFIT") && nodes.ContainsKey("SHOWYGAUSSFIT"))
            {
                try
                {
                    ShowGaussFit = _isProfileXM ? (bool)nodes["SHOWXGAUSSFIT"] : (bool)nodes["SHOWYGAUSSFIT"];
                }
                catch { };
            }
            if (nodes.ContainsKey(BeamProfileStateNames.SHOW_GAUSS_FIT.ToString()))
            {
                try
                {
                    ShowGaussFit = (bool)nodes[BeamProfileStateNames.SHOW_GAUSS_FIT.ToString()];
                }
                catch { };
            }
            if (nodes.ContainsKey(BeamProfileStateNames.SHOW_BEAM_WIDTH.ToString()))
            {
                try
                {
                    ShowBeamWidth = (bool)nodes[BeamProfileStateNames.SHOW_BEAM_WIDTH.ToString()];
                }
                catch { };
            }

            if (nodes.ContainsKey("SHOWBEAMX") && nodes.ContainsKey("SHOWBEAMY"))
            {
                try
                {
                    ShowBeamWidth = _isProfileXM ? (bool)nodes["SHOWBEAMX"] : (bool)nodes["SHOWBEAMY"];
                }
                catch { };
            }
            if (nodes.ContainsKey(BeamProfileStateNames.SHOW_TOPHAT.ToString()))
            {
                try
                {
                    ShowTophat = (bool)nodes[BeamProfileStateNames.SHOW_TOPHAT.ToString()];
                }
                catch { };
            }
            if (nodes.ContainsKey("SHOWTOPHAT"))
            {
                try
                {
                    ShowTophat = (bool)(nodes["SHOWTOPHAT"]);
                }
                catch { };
            }

            if (nodes.ContainsKey(BeamProfileStateNames.SHOW_CALIPER.ToString()))
            {
                try
                {
                    ShowCaliper = (bool)nodes[BeamProfileStateNames.SHOW_CALIPER.ToString()];
                }
                catch { };
            }

            if (nodes.ContainsKey(BeamProfileStateNames.ZOOM_V2.ToString()))
            {
                try
                {
                    // Zoom is written to the field, so it is neither clamped nor announced to
                    // listeners. Pan below goes through the property, which clamps it and sends
                    // VisibleRangeChanged.
                    _zoom = (double)nodes[BeamProfileStateNames.ZOOM_V2.ToString()];
                }
                catch { }
            }

            if (nodes.ContainsKey(BeamProfileStateNames.PAN_V2.ToString()))
            {
                try
                {
                    Pan = (double)nodes[BeamProfileStateNames.PAN_V2.ToString()];
                }
                catch { }
            }
        }
        #endregion

        #region IBeamProfile
        public string PowerDataFormat
        {
            // "n" is the standard .NET numeric format, used when no translator is available.
            get { return _fluenceTranslator == null ? "n" : _fluenceTranslator.DefaultFormat; }
        }

        public string LengthDataFormat
        {
            get { return _lengthTranslator == null ? "n" : _lengthTranslator.DefaultFormat; }
        }
        #endregion

        /// <summary>
        /// Zoom 0 shows the whole range and Pan 0.5 centres it. Each setter notifies only when its
        /// value actually changes.
        /// </summary>
        public void Reset()
        {
            this.Zoom = 0;
            this.Pan = 0.5;
        }
    }
}
