/*
 * Maps the camera's BinningMode enum parameter to strings of the form "NxN" for modes 1 to 4.
 * Reads and writes go to the data source each time, and nothing is cached. While disconnected, the
 * getter reports "1x1", the setter does nothing and the supported list is empty. Exceptions raised
 * inside the try blocks are swallowed. The setter notifies registered IBinningChange subscribers
 * when the mode it read before writing differs from the requested one.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno
{
    public class ElrenoBinning : SingletonRefObject,
        IBinning, ISupportServerChange
    {
        readonly IPleoraRawDataSource _ds;

        readonly ServerChangeCollection<IBinningChange> _callbacks = new ServerChangeCollection<IBinningChange>();

        public ElrenoBinning(ICoreLogicTrunk trunk)
        {
            if (trunk == null)
            {
                throw new ArgumentNullException("trunk");
            }

            _ds = (IPleoraRawDataSource)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            if (_ds == null)
            {
                throw new InvalidOperationException("No raw data source found in the trunk");
            }
        }

        #region IBinning Members

        public string Binning
        {
            get
            {
                // The getter also reports "1x1" for any mode other than 2, 3 or 4, including mode
                // 1, and when an exception occurs while reading.
                var binning = "1x1";
                if (!_ds.IsConnected)
                {
                    return binning;
                }

                try
                {
                    switch (_ds.UseEnumParameter("BinningMode", p => p.Value))
                    {
                        case 2:
                            binning = "2x2";
                            break;
                        case 3:
                            binning = "3x3";
                            break;
                        case 4:
                            binning = "4x4";
                            break;
                    }
                }
                catch
                {
                }

                return binning;
            }
            set
            {
                if (!_ds.IsConnected)
                {
                    return;
                }

                // Only symmetric text passes: "2x2" is accepted, while "2x3", "2" and "2x2x2"
                // return without touching the camera; the halves are compared as strings, so
                // "02x2" is rejected as well.
                var binValues = value.Split('x');
                if (binValues.Length != 2)
                {
                    return;
                }

                if (binValues[0] != binValues[1])
                {
                    return;
                }

                try
                {
                    int? binMode = null;
                    // The mode is read before the write so that the check below can tell whether
                    // it changed; non-numeric text makes int.Parse throw, and the catch swallows
                    // that exception.
                    var curMode = _ds.UseEnumParameter("BinningMode", p => p.Value);
                    // Each case maps to the same number, so only 1 to 4 produce a write.
                    switch (int.Parse(binValues[0]))
                    {
                        case 1:
                            binMode = 1;
                            break;
                        case 2:
                            binMode = 2;
                            break;
                        case 3:
                            binMode = 3;
                            break;
                        case 4:
                            binMode = 4;
                            break;
                    }
                    if (binMode != null)
                    {
                        _ds.UseEnumParameter("BinningMode", p => p.Value = (int)binMode);
                    }

                    // Subscribers are called inside the try, so an exception they throw is
                    // swallowed too.
                    if (curMode != binMode)
                    {
                        _callbacks.CallAll(cb => cb.BinningChanged(this));
                    }
                }
                catch
                {
                }
            }
        }

        public IList<string> GetSupportedBinning()
        {
            var binnings = new List<string>();
            if (!_ds.IsConnected)
            {
                return binnings;
            }

            try
            {
                IList<int> supportedVals = new List<int>();
                _ds.UseEnumParameter("BinningMode",
                    p =>
                    {
                        foreach (var possibleVal in p.PossibleValues)
                        {
                            supportedVals.Add(possibleVal.ValueInt);
                        }
                        // Only 2x2, 3x3 and 4x4 are listed, in that order; mode 1 is not reported
                        // even when the camera allows it.
                        if (supportedVals.Contains(2))
                        {
                            binnings.Add("2x2");
                        }
                        if (supportedVals.Contains(3))
                        {
                            binnings.Add("3x3");
                        }
                        if (supportedVals.Contains(4))
                        {
                            binnings.Add("4x4");
                        }
                    });
            }
            catch
            {
            }

            return binnings;
        }

        #endregion

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IBinningChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IBinningChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // A callback of another type is ignored here, whereas ElrenoBPP.EventRefresh throws
            // for one.
            var bChange = callback as IBinningChange;
            if (bChange == null)
            {
                return;
            }

            bChange.BinningChanged(this);
        }

        #endregion
    }
}
