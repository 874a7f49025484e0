/*
 * Wraps the data source's blooming correction control for automation, and gates it on whether the
 * point spread coordinator reports blooming correction as supported. The constructor resolves
 * three required interfaces and throws InvalidOperationException if any lookup fails. It then
 * registers a PointSpreadErrorChangeRouter and subscribes to that router's availability event. The
 * handler caches the supported flag in _supported and switches correction off whenever it becomes
 * unavailable. The Enabled setter refuses to turn correction on while it is unavailable.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Shared.Routers.DataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Automation
{
    public class AutomatedBloomingCorrection : SingletonRefObject, IABloomingCorrection
    {
        private IBloomingCorrection _enabler;
        /// <summary>
        /// Stays false until AvailabiliytChangedHandler first runs, so CorrectionIsAvailable
        /// reports false before then.
        /// </summary>
        private bool _supported;

        public AutomatedBloomingCorrection(ISupportGetInterfaceX coreTrunk)
        {
            var dataSourceTrunk = coreTrunk.GetInterfaceX("DATA_SOURCE_TRUNK") as ISupportGetInterfaceX;
            if (dataSourceTrunk == null) //REQUIRED
            {
                throw new InvalidOperationException("AutomatedBloomingCorrection could not get the data source trunk");
            }

            _enabler = dataSourceTrunk.GetInterfaceX("BLOOMING_CORRECTION") as IBloomingCorrection;
            if (_enabler == null) //REQUIRED
            {
                throw new InvalidOperationException("AutomatedBloomingCorrection could not get the IBloomingCorrection");
            }

            var coordinator = dataSourceTrunk.GetInterfaceX("POINT_SPREAD_COORDINATOR") as IPointSpreadCoordinator;
            if (coordinator == null) //REQUIRED
            {
                throw new InvalidOperationException("AutomatedBloomingCorrection could not get the IPointSpreadCoordinator");
            }

            var router = new PointSpreadErrorChangeRouter();
            if (!coordinator.AddCallback(router))
            {
                throw new InvalidOperationException("AutomatedBloomingCorrection could not register callback with IPointSpreadCoordinator");
            }
            // Subscribed before EventRefresh so that any availability event raised by the refresh
            // reaches the handler.
            router.AvailabiliytChanged += AvailabiliytChangedHandler;
            coordinator.EventRefresh(router);
        }

        void AvailabiliytChangedHandler(Object sender)
        {
            var coord = sender as IPointSpreadCoordinator;
            if (coord == null)
            {
                throw new InvalidOperationException("Sender was not an IPointSpreadCoordinator");
            }

            _supported = coord.BloomingCorrectionIsSupported;
            if (!CorrectionIsAvailable)
            {
                Enabled = false;
            }
        }

        public bool Enabled
        {
            get { return _enabler.Enabled; }
            set
            {
                // The target is value ANDed with availability. For example, if correction is
                // unavailable and value is true, the target is false; if correction is already
                // off, the setter returns without writing.
                if (Enabled == (CorrectionIsAvailable && value))
                {
                    return;
                }
                _enabler.Enabled = CorrectionIsAvailable && value;
            }
        }

        public int Wavelength
        {
            get { return _enabler.Wavelength; }
            set { _enabler.Wavelength = value; }
        }

        public bool CorrectionIsAvailable
        {
            get
            {
                return _enabler.CorrectionIsAvailable && _supported;
            }
        }
    }
}
