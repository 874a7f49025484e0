/*
 * Exposes the camera's DieMode boolean parameter as a property and notifies registered callbacks
 * when a write changes it. The raw data source is looked up from the trunk on first use and then
 * cached. Reads return false and writes do nothing while it is disconnected.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.IV
{
    public class PyrocamIVDieMode : SingletonRefObject, IPyrocamIVDieMode
    {
        private ICoreLogicTrunk _rawDSTrunk;
        private ServerChangeCollection<IPyrocamIVDieModeChange> _callbackImp;
        private IPleoraRawDataSource _ds = null;

        /// <summary>
        /// Only the trunk is checked here, so a trunk without a raw data source fails on first use
        /// of DieMode rather than at construction.
        /// </summary>
        public PyrocamIVDieMode(ICoreLogicTrunk trunk)
        {
            if (trunk == null)
            {
                throw new System.ArgumentNullException(nameof(trunk));
            }
            _callbackImp = new ServerChangeCollection<IPyrocamIVDieModeChange>();

            _rawDSTrunk = trunk;
        }

        public bool DieMode
        {
            get
            {
                return !DS.IsConnected ? false : DS.UseBooleanParameter("DieMode",
                    p => { return p.Value; });
            }
            set
            {
                if (!DS.IsConnected)
                    return;

                // The new value is compared with the value read back from the camera, so an
                // unchanged write neither touches the parameter nor fires callbacks.
                if (value == this.DieMode)
                    return;

                DS.UseBooleanParameter("DieMode",
                    p => { return p.Value = value; });

                _callbackImp.CallAll(cb => { cb.DieModeChanged(this); });
            }
        }

        /// <summary>
        /// Cached once found; while the trunk has none, each access looks again and throws
        /// InvalidOperationException.
        /// </summary>
        private IPleoraRawDataSource DS
        {
            get
            {
                if (_ds == null)
                {
                    _ds = (IPleoraRawDataSource)_rawDSTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
                }
                if (_ds == null)
                {
                    throw new System.InvalidOperationException("Unable to find the PleaoraRawDataSource");
                }
                return _ds;
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbackImp.AddCallback(callback as IPyrocamIVDieModeChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // A callback of another type yields null and is ignored.
            IPyrocamIVDieModeChange cb = callback as IPyrocamIVDieModeChange;
            if (cb == null)
            {
                return;
            }

            cb.DieModeChanged(this);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as IPyrocamIVDieModeChange);
        }
    }
}
