/*
 * Keeps an origin point as fractions of the frame's width and height, converts it to and from
 * pixel positions, and notifies registered IOriginChange listeners when it moves or the frame size
 * changes. The constructor gets the data source trunk, result processor and crosshair from the
 * result engine by key, and throws if any is missing or refuses registration. When the data source
 * switches, a raw data source router is detached and a new one attached; its frame format events
 * update the stored size. Crosshair events keep the last crosshair position for the
 * CURRENT_CROSSHAIR mode, and GetState and SetState save and restore the type and fraction.
 */
using System;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System.Windows;
using Fenreria.Shared;
using Fenreria.Interfaces.Events;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.Routers;

namespace Fenreria.Result.Translator
{
    public class Origin : IOrigin, ISupportServerChange, ICalculate, IUniqueKey
    {
        /// <summary>
        /// Listeners notified on each origin or size change; filled through AddCallback.
        /// </summary>
        private ServerChangeCollection<IOriginChange> _callbacks = new ServerChangeCollection<IOriginChange>();
        private string _uniqueKey;
        private OriginTypes _originType;
        /// <summary>
        /// Origin as fractions of the frame. Through OriginPercentageCenter each coordinate is
        /// clamped to 0..1. The pixel value is derived on read, so a frame size change rescales it
        /// without touching this field.
        /// </summary>
        private Point _originCenter;
        /// <summary>
        /// Router for the current raw data source; null until a data source connects and again
        /// after DSChanging.
        /// </summary>
        private RawDataSourceRouter _rdsRouter;
        /// <summary>
        /// Frame width minus one; zero until a frame format or frame arrives.
        /// </summary>
        private int _currentWidth;
        private int _currentHeight;

        /// <summary>
        /// Last crosshair position received; the CURRENT_CROSSHAIR mode scales it by the full frame
        /// size.
        /// </summary>
        private Point _crosshairPosition;

        public Origin(ISupportGetInterfaceX resultEngine)
        {
            _uniqueKey = Guid.NewGuid().ToString();
            _originCenter = new Point(0, 1);
            _crosshairPosition = new Point(0,0);

            if (resultEngine == null)
                throw new ArgumentException("ResultEngine");

            ISupportGetInterfaceX trunk = 
                resultEngine.GetInterfaceX("DATA_SOURCE_TRUNK") as ISupportGetInterfaceX;
            if (trunk == null)
                throw new InvalidOperationException("Origin was unable to get the DataSourceTrunk from the ResultEngine");

            var ssc = (Fenreria.Interfaces.DataSource.ISourceSelectConnect)trunk.GetInterfaceX("SOURCE_SELECT_CONNECT");
            if (ssc == null)
                throw new InvalidOperationException("Origin is unable to find the SourceSelectConnect in the trunk");

            // The router turns data source switches into DSChanging and DSChanged calls, which
            // move the frame format subscription to the new raw data source.
            DataSourceChangeRouter router = new DataSourceChangeRouter();
            router.DSChanged += new Void_Object(DSChanged);
            router.DSChanging += new Void_Object(DSChanging);

            if (!ssc.AddCallback(router))
                throw new InvalidOperationException("Origin unable to register for DataSourceChange events");

            ISupportServerChange ss_rp = resultEngine.GetInterfaceX("RESULT_PROCESSOR") as ISupportServerChange;
            if (ss_rp == null)
                throw new InvalidOperationException("Origin was unable to get the ResultProcessor from the ResultEngine");

            if (!ss_rp.AddCallback(this))
                throw new InvalidOperationException("Origin was unable to add itself as a callback with the ResultProcessor");

            ISupportServerChange ss_cross = resultEngine.GetInterfaceX("CROSSHAIR") as ISupportServerChange;
            if (ss_cross == null)
                throw new InvalidOperationException("Origin was unable to get the Crosshair from the ResultEngine");

            CrosshairChangeRouter crosshairRouter = new CrosshairChangeRouter();
            if (!ss_cross.AddCallback(crosshairRouter))
                throw new InvalidOperationException("Origin was unable to register for Crosshair change events");

            // The handler is attached after registering, so EventRefresh is called to push the
            // current crosshair position into it at once.
            crosshairRouter.CrosshairPositionChange += crosshairRouter_CrosshairPositionChange;
            ss_cross.EventRefresh(crosshairRouter);
        }

        void crosshairRouter_CrosshairPositionChange(Point p)
        {
            _crosshairPosition = p;
        }

        public OriginTypes OriginType
        {
            get{ 
                return _originType;
            }
            set
            {
                // CURRENT_CROSSHAIR is recomputed even when reselected, since the crosshair may
                // have moved since it was last applied.
                if(value == _originType && value != OriginTypes.CURRENT_CROSSHAIR/* MarkedOrigin always needs updating */)
                    return;

                _originType = value;
                switch (_originType)
                {
                    case OriginTypes.CENTER:
                        // Integer halving of the full frame size: for a 640x480 frame (stored as
                        // 639 and 479) this gives 320 and 240, which the OriginCenter setter turns
                        // into about 0.5008 and 0.5010.
                        OriginCenter = new Point( (_currentWidth + 1) / 2, (_currentHeight + 1) /  2 );
                        break;

                    case OriginTypes.CURRENT_CROSSHAIR:
                        // Crosshair coordinates are scaled by the full frame size, then divided by
                        // the stored size in the OriginCenter setter; crosshair X 0.5 with width
                        // 640 gives 320, stored as about 0.5008.
                        OriginCenter = new Point((_currentWidth + 1) * _crosshairPosition.X,
                                                 (_currentHeight + 1) * _crosshairPosition.Y);
                        break;
                    default:
                        // Other types reset the fraction directly, without the clamp or the
                        // setter's own notification.
                        _originCenter = new Point(0.0, 1.0);
                        break;
                }

                // Listeners are notified here as well, so a CENTER or CURRENT_CROSSHAIR change can
                // reach them twice, once more through the OriginPercentageCenter setter.
                _callbacks.CallAll(cb=>cb.OriginChanged(this) );
            }
        }

        public Point OriginCenter
        {
            get
            {
                // Pixel position from the stored fraction and stored size; a fraction of 0.5 with
                // stored width 639 reads back as 319.5.
                return new Point(
                    _originCenter.X*_currentWidth,
                    _originCenter.Y*_currentHeight);
            }
            set
            {
                if(value == _originCenter)
                    return;

                // Pixel values become fractions; a zero size, before any frame is known, maps to 0
                // instead of dividing by zero.
                value.X = _currentWidth == 0 ? 0 : value.X/_currentWidth;
                value.Y = _currentHeight == 0 ? 0 : value.Y/_currentHeight;

                OriginPercentageCenter = value;
            }
        }

        public Point OriginPercentageCenter
        {
            get
            {
                return _originCenter;
            }
            set
            {
                if(value == _originCenter)
                    return;

                // Each coordinate is clamped to 0..1, so (1.4, -0.2) is stored as (1, 0).
                value.X = Math.Max(value.X, 0);
                value.Y = Math.Max(value.Y, 0);
                value.X = Math.Min(value.X, 1);
                value.Y = Math.Min(value.Y, 1);

                _originCenter = value;

                _callbacks.CallAll(cb=>cb.OriginChanged(this) );
            }
        }

        private void DSChanging(object sender)
        {
            Fenreria.Interfaces.DataSource.ISourceSelectConnect ssc = sender as Fenreria.Interfaces.DataSource.ISourceSelectConnect;
            try
            {
                // Nothing to detach when no raw data source was connected.
                if (_rdsRouter == null)
                    return;

                if (ssc != null)
                {
                    // Detaches from the raw data source of the outgoing connection. Socket and
                    // remoting failures are swallowed, and the finally clears the router in every
                    // case, so the next DSChanged starts fresh.
                    ISupportServerChange rds = ((ISupportGetInterfaceX)ssc.RawDataSourceTrunk)?.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange;
                    rds?.RemoveCallbackSafe(_rdsRouter);
                }
            }
            catch(System.Net.Sockets.SocketException) { }
            catch(System.Runtime.Remoting.RemotingException) { }
            finally
            {
                _rdsRouter = null;
            }
        }

        private void DSChanged(object sender)
        {
            Fenreria.Interfaces.DataSource.ISourceSelectConnect ssc = sender as Fenreria.Interfaces.DataSource.ISourceSelectConnect;

            if(ssc == null)
                throw new ArgumentException("SourceSelectConnect");

            Fenreria.TreePattern.Interfaces.ISupportInterfaceX rdsTrunk = ssc.RawDataSourceTrunk;
            if(rdsTrunk == null)
                throw new InvalidOperationException("Origin is unable to get the RawDataSource trunk from SourceSelectConnect");

            ISupportServerChange rds =
                (ISupportServerChange)rdsTrunk.GetInterfaceX("RAW_DATA_SOURCE");

            if(rds == null)
                throw new InvalidOperationException("Origin is unable to get the RawDataSource from the RawDataSource trunk");

            // A new router for each connection; the earlier one was dropped in DSChanging.
            _rdsRouter = new RawDataSourceRouter("Origin");
            if(!rds.AddCallback(_rdsRouter))
                throw new InvalidOperationException("Origin is unable to register for FrameFormatChange events");

            // Subscribed after registration, so EventRefresh pushes the current frame format
            // immediately rather than waiting for the next change.
            _rdsRouter.FrameFormatChange += FrameFormatChange;
            rds.EventRefresh(_rdsRouter);
        }

        private void FrameFormatChange(object sender)
        {
            if (!(sender is Fenreria.Interfaces.RawDataSource.IRawDataSource))
                throw new InvalidOperationException("Expecting and IRawDataSource here");           

            Fenreria.Interfaces.IRawFrameFormat format =
                (sender as Fenreria.Interfaces.RawDataSource.IRawDataSource).CurrentFrameFormat;

            // Stores size minus one, so a 640x480 format gives 639 and 479. Listeners hear only of
            // real changes, and the fraction is kept, so the pixel origin scales with the frame.
            if(_currentWidth != (format.Width - 1) || _currentHeight != (format.Height - 1))
            {
                _currentWidth = format.Width - 1;
                _currentHeight = format.Height - 1;

                _callbacks.CallAll(cb=>cb.OriginChanged(this));
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            // A callback that is not an IOriginChange is passed on as null.
            return _callbacks.AddCallback(callback as IOriginChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IOriginChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // The hard cast throws for a callback of another type; only a null callback is skipped
            // by the check.
            IOriginChange oc = (IOriginChange)callback;
            if (oc != null)
                oc.OriginChanged(this);
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // Each key is applied in its own try, so a missing or badly typed value leaves the
            // other intact. The type goes first, so a saved point then overrides the point the
            // type setter computed.
            try
            {
                if (nodes.ContainsKey("ORIGIN_TYPE"))
                    OriginType = (OriginTypes)nodes["ORIGIN_TYPE"];
            }
            catch{}

            try
            {
                if (nodes.ContainsKey("ORIGIN_POINT"))
                    OriginPercentageCenter = (System.Windows.Point)nodes["ORIGIN_POINT"];
            }
            catch{}
        }

        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary nodes = new PersistentStateDictionary();
            // Only the fraction and the type are saved; the size comes from live frames and the
            // key from the new instance.
            nodes.Add("ORIGIN_POINT", OriginPercentageCenter);
            nodes.Add("ORIGIN_TYPE", OriginType);
            return nodes;
        }

        #region ICalculate Members

        public void ReceiveData(Fenreria.Interfaces.IFrame frame, ILineCollection lines)
        {
            // Frames update the size silently, without notifying listeners as FrameFormatChange
            // does.
            if(_currentHeight != (frame.Height - 1) || _currentWidth != (frame.Width - 1))
            {
                _currentHeight = frame.Height - 1;
                _currentWidth = frame.Width - 1;
            }
        }

        /// <summary>
        /// Nothing to compute; the origin is updated through its setters and events.
        /// </summary>
        public void Calculate() { } 
        #endregion

        #region IUniqueKey Members

        public string UniqueKey
        {
            get 
            {
                // A fresh GUID per instance, set in the constructor and not part of the saved
                // state.
                return _uniqueKey;
            }
        }

        #endregion
    }
}
