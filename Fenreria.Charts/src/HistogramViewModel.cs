/*
 * Keeps the histogram's auto-scale flag and its X and Y zoom levels, and tells registered change
 * callbacks whenever one changes or a pan or reset is requested. Zoom values are clamped to 0
 * through ZOOM_MAX, and turning auto-scale on zeroes both zooms first. Only the auto-scale flag is
 * persisted, so the zoom levels start at zero on each run.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.Charts;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Charts
{
    public class HistogramViewModel: IHistogramViewModel, ISupportServerChange, IPersistent
    {
        /// <summary>
        /// Upper bound for both zoom levels; larger values are clamped to it.
        /// </summary>
        public const double ZOOM_MAX = 20;
        private ServerChangeCollection<IHistogramViewModelChange> _callbackList = new ServerChangeCollection<IHistogramViewModelChange>();
        private bool _autoScale;
        private double _xZoom;
        private double _yZoom;

        public bool AutoScale
        {
            get
            {
                return _autoScale;
            }
            set
            {
                // Skipping unchanged values keeps callbacks from firing when nothing changed,
                // including when SetState restores the value already held.
                if (_autoScale == value)
                {
                    return;
                }

                _autoScale = value;

                // Zeroing goes through the zoom setters, so callbacks see XZoomChanged and
                // YZoomChanged (for a zoom that was not already zero) before AutoScaleChanged.
                // Turning auto-scale off leaves the zooms as they are.
                if (_autoScale)
                {
                    XZoom = 0;
                    YZoom = 0;
                }

                _callbackList.CallAll((cb) => { cb.AutoScaleChanged(this); });
            }
        }

        public double XZoom
        {
            get
            {
                return _xZoom;
            }
            set
            {
                if (_xZoom == value)
                {
                    return;
                }
                // Out-of-range input is clamped rather than rejected: -3 becomes 0 and 25 becomes
                // ZOOM_MAX.
                if (value < 0)
                {
                    value = 0;
                }
                if (value > ZOOM_MAX )
                {
                    value = ZOOM_MAX;
                }
                _xZoom = value;
                
                _callbackList.CallAll((cb) => { cb.XZoomChanged(this); });
            }
        }

        public double YZoom
        {
            get
            {
                return _yZoom;
            }
            set
            {
                if (_yZoom == value)
                {
                    return;
                }

                if (value < 0)
                {
                    value = 0;
                }
                if (value > ZOOM_MAX)
                {
                    value = ZOOM_MAX;
                }


                _yZoom = value;

                _callbackList.CallAll((cb) => { cb.YZoomChanged(this); });
            }
        }

        public void PanUp()
        {
            // Panning keeps no state here; the callbacks carry out the move.
            _callbackList.CallAll((cb) => { cb.PanUpChanged(this); });
        }

        public void PanDown()
        {
            _callbackList.CallAll((cb) => { cb.PanDownChanged(this); });
        }

        public void ResetPanZoom()
        {
            // The zooms are zeroed before the reset callback, so listeners already see zero zoom
            // when it arrives.
            XZoom = 0;
            YZoom = 0;
            _callbackList.CallAll((cb) => { cb.ResetPanZoomChanged(this); });
        }

        public bool AddCallback(IServerChange callback)
        {
            // A callback that is not an IHistogramViewModelChange reaches the collection as null.
            return _callbackList.AddCallback(callback as IHistogramViewModelChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackList.RemoveCallback(callback as IHistogramViewModelChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IHistogramViewModelChange).AutoScaleChanged(this);
            (callback as IHistogramViewModelChange).XZoomChanged(this);
            (callback as IHistogramViewModelChange).YZoomChanged(this);
        }

        // Maintains some settings for the next run of the program
        #region Persistence of AutoScale
        enum HistogramStateNames
        {
            /// <summary>
            /// The member name is the key under which GetState and SetState store the flag.
            /// </summary>
            AutoScale
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                if (nodes.ContainsKey(HistogramStateNames.AutoScale.ToString()))
                {
                    // Assigning through the property means that restoring true also zeroes the
                    // zooms and notifies callbacks. A stored value that is not a bool is dropped
                    // by the catch.
                    AutoScale = (bool)nodes[HistogramStateNames.AutoScale.ToString()];
                }
            }
            catch (System.Exception)
            {

            }
        }

        public IPersistentStateDictionary GetState()
        {
            PersistentStateDictionary state = new PersistentStateDictionary();
            state.Add(HistogramStateNames.AutoScale.ToString(), AutoScale);

            return state;
        }
        #endregion
    }
}
