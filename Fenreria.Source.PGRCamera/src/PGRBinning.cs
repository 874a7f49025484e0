/*
 * Holds the camera's current binning mode as a string of the form "NxN" and only accepts values
 * from a list built from a maximum binning factor. The list is rebuilt whenever the maximum
 * changes, and the current value is reset when it falls outside the new list. Setting a valid
 * binning notifies the registered IBinningChange callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.PGRCamera;

namespace Fenreria.Source.PGRCamera
{
    public class PGRBinning : SingletonRefObject, IPGRBinning
    {
        private string _binning;
        private int _maxBinning;
        private IList<string> _binningList;
        private readonly ServerChangeCollection<IBinningChange> _callbackImp;

        public PGRBinning(ICoreLogicTrunk dsTrunk)
        {
            if (dsTrunk == null)
            {
                throw new InvalidOperationException("Invalid trunk used to create PGRBinning");
            }

            _callbackImp = new ServerChangeCollection<IBinningChange>();
            _binning = "1x1";
            // With these defaults the list becomes {"1x1", "2x2"}, and "1x1" stays selected.
            _maxBinning = 2;
            CalculateSupportedBinning();
        }

        /// <summary>
        /// Builds one "ixi" entry for each i from 1 to _maxBinning. For example, a maximum of 3
        /// gives "1x1", "2x2" and "3x3".
        /// </summary>
        private void CalculateSupportedBinning()
        {
            _binningList = new List<string>();

            for (int i = 1; i <= _maxBinning; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(i.ToString());
                sb.Append("x");
                sb.Append(i.ToString());
                _binningList.Add(sb.ToString());
            }

            // Keeps the current value valid after the maximum shrinks. For example, "3x3" with the
            // maximum lowered to 2 falls back to "1x1".
            if (!_binningList.Contains(_binning))
                _binning = _binningList[0];
        }

        public string Binning
        {
            get { return _binning; }
            set
            {
                // Null or unlisted values are ignored silently, and no callbacks fire.
                if (value == null || !_binningList.Contains(value))
                    return;
                _binning = value;
                // Notification holds the same lock as AddCallback and RemoveCallback, so
                // registrations cannot change mid-notification.
                lock (_callbackImp)
                    _callbackImp.CallAll((cb) => cb.BinningChanged(this));
            }
        }

        public int MaxBinning
        {
            get { return _maxBinning; }
            set
            {
                // Only positive values rebuild the list. Zero or negative values store 0 and leave
                // the previous list in place.
                if (value > 0)
                {
                    _maxBinning = value;
                    CalculateSupportedBinning();
                }
                else
                    _maxBinning = 0;
            }
        }

        /// <summary>
        /// Returns the stored list itself. A recalculation replaces it with a new list, so a
        /// reference obtained earlier keeps the old entries.
        /// </summary>
        public IList<string> GetSupportedBinning()
        {
            return _binningList;
        }

        public override string ToString()
        {
            return _binning;
        }

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                // A callback that does not implement IBinningChange is rejected with false.
                IBinningChange ourCallback = callback as IBinningChange;
                return (ourCallback != null && _callbackImp.AddCallback(ourCallback));
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                IBinningChange ourCallback = callback as IBinningChange;
                return (ourCallback != null && _callbackImp.RemoveCallback(ourCallback));
            }
        }

        /// <summary>
        /// Sends the current binning to this one callback only, without registering it.
        /// </summary>
        public void EventRefresh(IServerChange yourRouter)
        {
            IBinningChange ourCallback = yourRouter as IBinningChange;
            if (ourCallback != null)
                ourCallback.BinningChanged(this);
        }

        #endregion
    }
}
