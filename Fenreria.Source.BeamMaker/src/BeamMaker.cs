using EvsaLix.Configuration;
using System;
using System.Globalization;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// Structure definining a beam
    /// </summary>
    public struct BeamMakerStruct
    {
        /// <summary>
        /// Beam angle, IN DEGREES
        /// </summary>
        public double BeamAngle;
        /// <summary>
        /// Horizontal beam size
        /// </summary>
        public double BeamToFrameScaleX;
        /// <summary>
        /// Vertical beam size
        /// </summary>
        public double BeamToFrameScaleY;
        /// <summary>
        /// Factor by which the beam intensity is scaled
        /// </summary>
        public double BeamIntensityScale;
        /// <summary>
        /// Distance between data points in X (in physical units (mm))
        /// </summary>
        public double PixelScaleX;

        /// <summary>
        /// Distance between data points in Y (in physical units (mm))
        /// </summary>
        public double PixelScaleY;
        /// <summary>
        /// X location of the center (normalized ie 0-1)
        /// </summary>
        public double CenterX;
        /// <summary>
        /// Y location of the center (normalized ie 0-1)
        /// </summary>
        public double CenterY;
        /// <summary>
        /// Number of bits of resolution of each pixel
        /// </summary>
        public int PixelBits;

        
        /// <summary>
        /// Constructor - just assigns all values given
        /// </summary>
        /// <param name="btfsX"> Horizontal beam size </param>
        /// <param name="btfsY"> Vertical beam size </param>
        /// <param name="bis"> Factor by which the beam intensity is scaled </param>
        /// <param name="psX"> Distance between data points in X </param>
        /// <param name="psY"> Distance between data points in Y </param>
        /// <param name="pb"> Number of bits of resolution of each pixel </param>
        /// <param name="ba"> Beam angle, IN DEGREES </param>
        /// <param name="centerX"> X location of the center (normalized ie 0-1) </param>
        /// <param name="centerY"> Y location of the center (normalized ie 0-1) </param>
        public BeamMakerStruct(double btfsX, double btfsY, double bis, double psX, double psY, int pb, double ba, double centerX, double centerY)
        {
            BeamAngle = ba;
            PixelScaleX = psX;
            PixelScaleY = psY;
            BeamToFrameScaleX = btfsX;
            BeamToFrameScaleY = btfsY;
            BeamIntensityScale = bis;
            PixelBits = pb;
            CenterX = centerX;
            CenterY = centerY;
        }

        /// <summary>
        /// override to string methods
        /// </summary>
        /// <returns> object as a string w/ invariant culture </returns>
        public override string ToString()
        {
            // Fields are joined with no separator in the fixed order shown, and with invariant
            // culture. The result is stable across machines but cannot be split back into its
            // fields.
            return BeamAngle.ToString(CultureInfo.InvariantCulture) +
                BeamToFrameScaleX.ToString(CultureInfo.InvariantCulture) +
                BeamToFrameScaleY.ToString(CultureInfo.InvariantCulture) +
                BeamIntensityScale.ToString(CultureInfo.InvariantCulture) +
                PixelScaleX.ToString(CultureInfo.InvariantCulture) +
                PixelScaleY.ToString(CultureInfo.InvariantCulture) + PixelBits.ToString() +
                CenterX.ToString(CultureInfo.InvariantCulture) +
                CenterY.ToString(CultureInfo.InvariantCulture);
        }
    }

    // ================================================= BMBeamArray ====================================================
    /// <summary>
    /// BMBeamArray will act as an container for the state and associated dictionary for the beam array model,
    /// as well as any IBeamArrayChange events that may go off based on its changed state. In short, it is an instance of the
    /// IBeamArray interface.
    /// </summary>
    public class BMBeamArray : SingletonRefObject, IBeamArray, ISupportServerChange, IPersistent
    {
        /// <summary>
        /// trunk access for logic computations through the computation module
        /// </summary>
        protected Fenreria.TreePattern.Interfaces.ICoreLogicTrunk _bmTrunk;

        /// <summary>
        /// Starting state matches _default, so a new array sits at the centre of every range: 100
        /// for the centroid deltas, 5 by 5 beams, offsets of 50.
        /// </summary>
        private BeamArrayStruct _value = new BeamArrayStruct(100, 100, 5, 5, 50, 50);

        /// <summary>
        /// Data structure containing all limits on the values in the beam array
        /// </summary>
        private readonly BeamArrayStruct _min = new BeamArrayStruct(10, 10, 1, 1, .0, .0);
        /// <summary>
        /// Every setter clamps into [_min, _max] field by field. For example, MRows set to 2 is
        /// stored as 1, and OffsetX set to 250 is stored as 100.
        /// </summary>
        private readonly BeamArrayStruct _max = new BeamArrayStruct(1000, 1000, 10, 10, 100, 100);
        /// <summary>
        /// Reported as the default through the Get...Range methods; nothing here resets _value to
        /// it.
        /// </summary>
        private readonly BeamArrayStruct _default = new BeamArrayStruct(100, 100, 5, 5, 50, 50);

        /// <summary>
        /// Data structure containing all possible increments on the values in the beam array param set
        /// </summary>
        private BeamArrayStruct _inc = new BeamArrayStruct(1, 1, 1, 1, 1, 1);



        /// <summary>
        /// Constructor - setting trunk, and checking to see if we are passed a null trunk
        /// </summary>
        /// <param name="trunk"> logic computation trunk </param>
        public BMBeamArray(ICoreLogicTrunk trunk)
        {
            // The trunk is only stored by this class, but a null one is refused here so that later
            // users of _bmTrunk never see null.
            if (trunk == null)
            {
                throw new ArgumentException(
                   "Valid trunk object required to create BMBeamArray");
            }


            _bmTrunk = trunk;
            // Created in the constructor because every setter and the callback methods lock on
            // this instance; it must never be null or replaced.
            _callbackImp = new ServerChangeCollection<IBeamArrayChange>();
        }

        /// <summary>
        /// A string representation
        /// </summary>
        /// <returns> object represented as a string </returns>
        public override string ToString()
        {
            // Delegates to BeamArrayStruct.ToString, so the text reflects the current, already
            // clamped, values.
            return (_value.ToString());
        }


        /// <summary>
        /// Callback implementation collection
        /// </summary>
        protected ServerChangeCollection<IBeamArrayChange> _callbackImp;


        /// <summary>
        /// beam array's delta x centroid
        /// </summary>
        public double CentroidDeltaX
        {
            get { return _value.CentroidDeltaX; }
            set
            {
                // The equality test is made against the raw value before clamping. An out-of-range
                // value that clamps to the current value is still stored and still notifies
                // listeners.
                if (value == _value.CentroidDeltaX)
                {
                    return;
                }

                // Max then Min keeps the result inside [_min, _max] for any finite input, provided
                // _min is not above _max.
                value = Math.Max(_min.CentroidDeltaX, value);
                value = Math.Min(_max.CentroidDeltaX, value);

                _value.CentroidDeltaX = value;

                // Listeners are called while the lock is held, so a listener that blocks delays
                // AddCallback, RemoveCallback and the other setters on other threads.
                lock (_callbackImp)
                {
                    _callbackImp.CallAll(cb => cb.CentroidDeltaXChanged(this));
                }

            }
        }
        /// <summary>
        /// beam array's delta y centroid
        /// </summary>
        public double CentroidDeltaY
        {
            get { return _value.CentroidDeltaY; }
            set
            {
                if (value == _value.CentroidDeltaY)
                {
                    return;
                }

                value = Math.Max(_min.CentroidDeltaY, value);
                value = Math.Min(_max.CentroidDeltaY, value);

                _value.CentroidDeltaY = value;

                lock (_callbackImp)
                {
                    _callbackImp.CallAll(cb => cb.CentroidDeltaYChanged(this));
                }
            }
        }
        /// <summary>
        /// beam array's M rows
        /// </summary>
        public int MRows
        {
            get { return _value.MRows; }
            set
            {
                if (value == _value.MRows)
                {
                    return;
                }

                // Example: with limits 1 to 10, a value of 0 becomes 1 and a value of 12 becomes
                // 10.
                value = Math.Max(_min.MRows, value);
                value = Math.Min(_max.MRows, value);

                _value.MRows = value;

                lock (_callbackImp)
                {
                    _callbackImp.CallAll(cb => cb.MRowsChanged(this));
                }
            }
        }
        /// <summary>
        /// beam array's N Cols
        /// </summary>
        public int NCols
        {
            get { return _value.NCols; }
            set
            {
                if (value == _value.NCols)
                {
                    return;
                }

                value = Math.Max(_min.NCols, value);
                value = Math.Min(_max.NCols, value);

                _value.NCols = value;

                lock (_callbackImp)
                {
                    _callbackImp.CallAll(cb => cb.NColsChanged(this));
                }
            }
        }
        /// <summary>
        /// beam array's X offset
        /// </summary>
        public double OffsetX
        {
            get { return _value.OffsetX; }
            set
            {
                if (value == _value.OffsetX)
                {
                    return;
                }

                value = Math.Max(_min.OffsetX, value);
                value = Math.Min(_max.OffsetX, value);

                _value.OffsetX = value;

                lock (_callbackImp)
                {
                    _callbackImp.CallAll(cb => cb.OffsetXChanged(this));
                }
            }
        }
        /// <summary>
        /// beam array's y offset
        /// </summary>
        public double OffsetY
        {
            get { return _value.OffsetY; }
            set
            {
                if (value == _value.OffsetY)
                {
                    return;
                }

                value = Math.Max(_min.OffsetY, value);
                value = Math.Min(_max.OffsetY, value);

                _value.OffsetY = value;

                lock (_callbackImp)
                {
                    // Notification follows the store, so listeners reading OffsetY during the
                    // callback see the new clamped value.
                    _callbackImp.CallAll(cb => cb.OffsetYChanged(this));
                }
            }
        }

        /// <summary>
        /// Getter to find the range of the X centroid delta
        /// </summary>
        /// <param name="dMin"> returning by reference out variable for the min </param>
        /// <param name="dMax"> returning by reference out variable for the max </param>
        /// <param name="dDefault"> returning by reference out variable for the default </param>
        public void GetCentroidDeltaXRange(out double dMin, out double dMax, out double dDefault)
        {
            dMin = _min.CentroidDeltaX;
            dMax = _max.CentroidDeltaX;
            dDefault = _default.CentroidDeltaX;
        }
        /// <summary>
        /// Getter to find the range of the Y centroid delta
        /// </summary>
        /// <param name="dMin"> returning by reference out variable for the min </param>
        /// <param name="dMax"> returning by reference out variable for the max </param>
        /// <param name="dDefault"> returning by reference out variable for the default </param>
        public void GetCentroidDeltaYRange(out double dMin, out double dMax, out double dDefault)
        {
            dMin = _min.CentroidDeltaY;
            dMax = _max.CentroidDeltaY;
            dDefault = _default.CentroidDeltaY;
        }
        /// <summary>
        /// Getter to find the ranges of M x N rows this beam source can handle
        /// </summary>
        /// <param name="iMin"> minimum value </param>
        /// <param name="iMax"> Maximum value </param>
        /// <param name="iDefault"> Default value </param>
        public void GetMRowsRange(out int iMin, out int iMax, out int iDefault)
        {
            iMin = _min.MRows;
            iMax = _max.MRows;
            iDefault = _default.MRows;
        }
        /// <summary>
        /// Getter for N Columns the beam source can operate on
        /// </summary>
        /// <param name="iMin"> minimum value </param>
        /// <param name="iMax"> maximum value </param>
        /// <param name="iDefault"> default value </param>
        public void GetNColsRange(out int iMin, out int iMax, out int iDefault)
        {
            iMin = _min.NCols;
            iMax = _max.NCols;
            iDefault = _default.NCols;
        }
        /// <summary>
        /// Getter to find the range of the X offset
        /// </summary>
        /// <param name="dMin"> returning by reference out variable for the min </param>
        /// <param name="dMax"> returning by reference out variable for the max </param>
        /// <param name="dDefault"> returning by reference out variable for the default </param>
        public void GetOffsetXRange(out double dMin, out double dMax, out double dDefault)
        {
            dMin = _min.OffsetX;
            dMax = _max.OffsetX;
            dDefault = _default.OffsetX;
        }
        /// <summary>
        /// Getter to find the range of the Y offset
        /// </summary>
        /// <param name="dMin"> returning by reference out variable for the min </param>
        /// <param name="dMax"> returning by reference out variable for the max </param>
        /// <param name="dDefault"> returning by reference out variable for the default </param>
        public void GetOffsetYRange(out double dMin, out double dMax, out double dDefault)
        {
            dMin = _min.OffsetY;
            dMax = _max.OffsetY;
            dDefault = _default.OffsetY;
        }

        /// <summary>
        /// Adding a callback to the callback implementation list
        /// </summary>
        /// <param name="callback"> object yearning to be called </param>
        /// <returns> success bool </returns>
        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                // A callback that is not an IBeamArrayChange arrives here as null after the cast;
                // what happens then is left to ServerChangeCollection.
                return _callbackImp.AddCallback(callback as IBeamArrayChange);
            }
        }

        /// <summary>
        /// Removes a callback from the callback implementation list
        /// </summary>
        /// <param name="callback"> object to be removed </param>
        /// <returns> success bool </returns>
        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.RemoveCallback(callback as IBeamArrayChange);
            }
        }

        /// <summary>
        /// force the beam array callbacks to go out 
        /// </summary>
        /// <param name="yourRouter"> router to make the call on </param>
        public void EventRefresh(IServerChange yourRouter)
        {
            // Any router that does not implement IBeamArrayChange is ignored without error.
            var yourSpecificRouter = yourRouter as IBeamArrayChange;
            if (yourSpecificRouter == null)
            {
                return;
            }

            // Sends every change notification in a fixed order, so a new or refreshed listener can
            // rebuild its full view of the array without diffing.
            yourSpecificRouter.CentroidDeltaXChanged(this);
            yourSpecificRouter.CentroidDeltaYChanged(this);
            yourSpecificRouter.MRowsChanged(this);
            yourSpecificRouter.NColsChanged(this);
            yourSpecificRouter.OffsetXChanged(this);
            yourSpecificRouter.OffsetYChanged(this);

        }

        /// <summary>
        /// Get the current beam array dictionary
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            // Keys are the BeamArrayState names as text, such as "M_ROWS". SetState reads the same
            // names, so renaming an enum member breaks saved state.
            var dict = new PersistentStateDictionary();

            var centroidDelX = BeamArrayState.CENTROID_DELTA_X.ToString();
            // The values are stored boxed with their own types, double or int. SetState unboxes
            // with exact casts, so the types written here must stay the same.
            dict[centroidDelX] = _value.CentroidDeltaX;

            var centroidDelY = BeamArrayState.CENTROID_DELTA_Y.ToString();
            dict[centroidDelY] = _value.CentroidDeltaY;

            var mRows = BeamArrayState.M_ROWS.ToString();
            dict[mRows] = _value.MRows;

            var nCols = BeamArrayState.N_COLS.ToString();
            dict[nCols] = _value.NCols;

            var offsetX = BeamArrayState.OFFSET_X.ToString();
            dict[offsetX] = _value.OffsetX;

            var offsetY = BeamArrayState.OFFSET_Y.ToString();
            dict[offsetY] = _value.OffsetY;

            return dict;
        }

        /// <summary>
        /// Set the current beam array dictionary
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            // Missing keys leave the current value as it is, so a partial dictionary restores only
            // what it holds.
            if (nodes.ContainsKey(BeamArrayState.CENTROID_DELTA_X.ToString()))
            {
                // Values are assigned straight to _value. They are not clamped to _min and _max,
                // and they skip the per-property equality check and notifications.
                _value.CentroidDeltaX = (double)nodes[BeamArrayState.CENTROID_DELTA_X.ToString()];
            }
            if (nodes.ContainsKey(BeamArrayState.CENTROID_DELTA_Y.ToString()))
            {
                _value.CentroidDeltaY = (double)nodes[BeamArrayState.CENTROID_DELTA_Y.ToString()];
            }
            if (nodes.ContainsKey(BeamArrayState.M_ROWS.ToString()))
            {
                // The unboxing cast needs a boxed int. A stored long or double throws
                // InvalidCastException, and then no notification is sent.
                _value.MRows = (int)nodes[BeamArrayState.M_ROWS.ToString()];
            }
            if (nodes.ContainsKey(BeamArrayState.N_COLS.ToString()))
            {
                _value.NCols = (int)nodes[BeamArrayState.N_COLS.ToString()];
            }
            if (nodes.ContainsKey(BeamArrayState.OFFSET_X.ToString()))
            {
                _value.OffsetX = (double)nodes[BeamArrayState.OFFSET_X.ToString()];
            }
            if (nodes.ContainsKey(BeamArrayState.OFFSET_Y.ToString()))
            {
                _value.OffsetY = (double)nodes[BeamArrayState.OFFSET_Y.ToString()];
            }

            // All changes are announced together after the whole state is applied, by passing each
            // registered callback to EventRefresh. Unlike the setters, this call is not made under
            // the lock.
            _callbackImp.CallAll(EventRefresh); 
        }

        

    }






    // ================================================ END BMBeamArray ==================================================







    // =============================================== BMBEAMLOCATION ====================================================
    /// <summary>
    /// BMBeamLocation service, computation will need a location parameter, so here we define it, along
    /// with the necessary interface functions.
    /// </summary>
    public class BMBeamLocation : SingletonRefObject, ISupportServerChange, IBMBeamLocation
    {
        private readonly ServerChangeCollection<IBeamMakerLocationChange> _callbackImp;

        /// <summary>
        /// Both coordinates are normalized: 0 and 1 are the frame edges, and 0.5 is the centre.
        /// </summary>
        private double _xLoc;
        private double _yLoc;


        /// <summary>
        /// Constructor - starting with a default location of the center of the pixels
        /// </summary>
        public BMBeamLocation()
        {
            _callbackImp = new ServerChangeCollection<IBeamMakerLocationChange>();
            // Both coordinates start at 0.5, the centre of the frame, and every later value is
            // held in [0, 1].
            _xLoc = .5;
            _yLoc = .5;
        }

        /// <summary>
        /// Manage the X location of the beam maker
        /// </summary>
        public double XLoc
        {
            get { return _xLoc; }
            set
            {
                // As in BMBeamArray, the comparison happens before clamping, so setting 1.5 when
                // the value is already 1 still notifies.
                if (value == _xLoc)
                {
                    return;
                }

                // Clamps the value into [0, 1]. Example: -0.2 becomes 0 and 1.3 becomes 1.
                value = Math.Min(1, value);
                value = Math.Max(.0, value);
                _xLoc = value;

                // Both XLoc and YLoc raise the same BeamMakerLocationChanged event, so listeners
                // must read both coordinates. Unlike BMBeamArray, this class takes no lock here.
                _callbackImp.CallAll(cb => cb.BeamMakerLocationChanged(this));
            }
        }

        /// <summary>
        /// Manage the Y location of the beam maker
        /// </summary>
        public double YLoc
        {
            get { return _yLoc; }
            set
            {
                if (value == _yLoc)
                {
                    return;
                }

                value = Math.Min(1, value);
                value = Math.Max(.0, value);
                _yLoc = value;

                _callbackImp.CallAll(cb => cb.BeamMakerLocationChanged(this));
            }
        }

        /// <summary>
        /// Adds a server change callback to the callback implementation
        /// </summary>
        /// <param name="callback"> callback to be added </param>
        /// <returns> success bool </returns>
        public bool AddCallback(IServerChange callback)
        {
            // Non-matching callback types are passed on as null after the cast.
            return _callbackImp.AddCallback(callback as IBeamMakerLocationChange);
        }

        /// <summary>
        /// Remove a callback from the callback implementation list
        /// </summary>
        /// <param name="callback"> to be removed </param>
        /// <returns> success bool </returns>
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as IBeamMakerLocationChange);
        }

        /// <summary>
        /// force the callbacks to happen
        /// </summary>
        /// <param name="callback"> which callback to force? </param>
        public void EventRefresh(IServerChange callback)
        {
            // A callback of another change type is silently skipped.
            var blocation = callback as IBeamMakerLocationChange;
            if (blocation == null)
            {
                return;
            }

            blocation.BeamMakerLocationChanged(this);
        }
    }
    // ============================================= END BMBEAMLOCATION ==================================================










    /// <summary>
    /// Structure containing the noise portion of the data
    /// </summary>
    public struct NoiseStruct
    {
        /// <summary>
        /// Signal to noise ration in dB (power based SNR)?
        /// the sdv of the noise is calculated from this SNR
        /// </summary>
        public double NoiseDB;
        /// <summary>
        /// what distribution will we use - use the NoiseDistribution enum
        /// </summary>
        public NoiseDistribution NoiseType;

        /// <summary>
        /// DC Offset to add onto the image
        /// </summary>
        public double OffsetDC;

        /// <summary>
        /// Constructor - assigns member variables to the noise generation methods/settings
        /// </summary>
        /// <param name="dBNoise"> Signal to noise ration in dB (power based SNR), The sdv of the noise is calculated from this SNR </param>
        /// <param name="type"> what distribution will we use - use the NoiseDistribution enum </param>
        /// <param name="dcOffset"> DC Offset to add onto the image </param>
        public NoiseStruct(double dBNoise, NoiseDistribution type, double dcOffset)
        {
            // Stored as given. The noise standard deviation is derived from this SNR elsewhere, so
            // zero or negative dB values are not rejected here.
            NoiseDB = dBNoise;
            NoiseType = type;
            OffsetDC = dcOffset;
        }

        /// <summary>
        /// override to string methods
        /// </summary>
        /// <returns> member variable data as a string in the invariant culture </returns>
        public override string ToString()
        {
            // Invariant culture keeps the decimal point as "." on every machine, so the same
            // settings always give the same string.
            return NoiseDB.ToString(CultureInfo.InvariantCulture) + NoiseType.ToString() +
                OffsetDC.ToString(CultureInfo.InvariantCulture);
        }
    }


    /// <summary>
    /// endumerated literals for beam arrays
    /// </summary>
    public enum BeamArrayState
    {
        /// <summary>
        /// X value of the centroid location to adjust from a start point (center is 0,0)
        /// </summary>
        CENTROID_DELTA_X,
        /// <summary>
        /// Y value of the centroid location to adjust from a start point (center is 0,0)
        /// </summary>
        CENTROID_DELTA_Y,
        /// <summary>
        /// M by N rows of the array
        /// </summary>
        M_ROWS,
        /// <summary>
        /// M by N cols of the array
        /// </summary>
        N_COLS,
        /// <summary>
        /// X distance between beams
        /// </summary>
        OFFSET_X,
        /// <summary>
        /// Y distance between beams
        /// </summary>
        OFFSET_Y

    }

    /// <summary>
    /// Enumerates the literals associated with Hermite state variables
    /// </summary>
    public enum HermiteState
    {
        /// <summary>
        /// Hold the number of 'M' terms
        /// </summary>
        M_TERMS,

        /// <summary>
        /// Hold the number of 'N' terms
        /// </summary>
        N_TERMS,
    }
    /// <summary>
    /// Enumerates the literals associated with Laguerre state variables
    /// </summary>
    public enum LaguerreState
    {
        /// <summary>
        /// Hold the number of 'L' terms
        /// </summary>
        L_TERMS,

        /// <summary>
        /// Hold the number of 'P' terms
        /// </summary>
        P_TERMS,

        /// <summary>
        /// Hold the number of test mode arrays
        /// </summary>
        MODE_TYPE
    }

}
