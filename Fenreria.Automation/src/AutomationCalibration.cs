/*
 * Provides calibration controls (ultracal, EGB setup, auto-X and beam handling) over core
 * interfaces looked up by name, and keeps a CalibrationStatus that it reports through
 * OnCalibrationStatusChange. Each interface is resolved from the data source trunk on first use
 * and cached; a missing one throws AutomationCoreCorruptionException. The first use of
 * CoreUltracal hooks the ultracal client notifier to an UltracalRouter and registers this object
 * on the ultracal interface. After that, router events and BeamDetectionChange calls update Status
 * and raise the event.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationCalibration : SingletonRefObject, IACalibration, IUltracalBeamDetection, IServerChange, IUniqueKey
    {
        private readonly ICoreLogicTrunk _coreTrunk;
        private ICoreLogicTrunk _coreDSTrunk;
        private IUltracal _ultracal;
        private ISetupEGB _setupEGB;
        private IAutoX _autoX;
        private IUltracalNotification _uNotifier;
        private readonly UltracalRouter _router = new UltracalRouter();

        /// <summary>
        /// Starts READY and changes to CALIBRATING or READY on router status changes, FAILED on
        /// router failure, BEAM_DETECTED when the beam is reported unblocked, and NOT_SUPPORTED
        /// whenever UltracalIsSupported finds no support.
        /// </summary>
        public CalibrationStatus Status { get; private set; } = CalibrationStatus.READY;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public AutomationCalibration(ICoreLogicTrunk trunk)
        {
            _coreTrunk = trunk;
            _router.StatusChanged += StatusChanged;
            _router.UltracalFailure += UltracalFailure;
        }

        private void UltracalFailure(object sender)
        {
            Status = CalibrationStatus.FAILED;
            FireStatusChanged();
        }

        /// <summary>
        /// Throws if the sender is not an IUltracalNotification; otherwise UltracalInProcess true
        /// gives CALIBRATING and false gives READY.
        /// </summary>
        private void StatusChanged(object sender)
        {
            var notification = sender as IUltracalNotification;
            if (notification == null)
            {
                throw new InvalidOperationException("Expected an IUltracalNotification here");
            }
            Status = notification.UltracalInProcess ? CalibrationStatus.CALIBRATING : CalibrationStatus.READY;
            FireStatusChanged();
        }

        public event CalibrationStatusDelegate OnCalibrationStatusChange;

        /// <summary>
        /// The support check runs first, so an unsupported source reports NOT_SUPPORTED without
        /// resolving any ultracal interface. Otherwise the calibration is toggled, and later status
        /// comes from router events.
        /// </summary>
        public void Ultracal()
        {
            if ( !UltracalIsSupported )
            {
                FireStatusChanged();
                return;
            }

            CoreUltracal.ToggleStart();
        }

        /// <summary>
        /// Exceptions from any subscriber are caught and dropped, so a failing handler never
        /// propagates into the router callback or public method that raised the change.
        /// </summary>
        private void FireStatusChanged()
        {
            if ( OnCalibrationStatusChange == null )
                return;

            try
            {
                OnCalibrationStatusChange(this);
            }
            catch (Exception)
            {
            }
        }

        public void SetupEGB()
        {
            CoreSetupEGB.ToggleStart();
        }

        public void AutoX()
        {
            CoreAutoX.ToggleStart();
        }

        public bool AutoXIsEnabled { get { return CoreAutoX.AutoXOn; } }

        /// <summary>
        /// AutoX only toggles, so Enable and Disable check the current state first; calling either
        /// twice leaves the state unchanged.
        /// </summary>
        public void EnableAutoX()
        {
            if ( !AutoXIsEnabled )
                AutoX();
        }

        public void DisableAutoX()
        {
            if ( AutoXIsEnabled)
                AutoX();
        }

        public void IgnoreBeam()
        {
            CoreUltracal.BeamBlocked = true;
        }

        private ICoreLogicTrunk CoreDsTrunk
        {
            get
            {
                if (_coreDSTrunk != null)
                    return _coreDSTrunk;

                _coreDSTrunk = (ICoreLogicTrunk)_coreTrunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));

                if (_coreDSTrunk == null)
                    throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));

                return _coreDSTrunk;
            }
        }

        /// <summary>
        /// Reads SupportsUltracal through the raw data source trunk and the raw data source, and a
        /// null for either gives false. A false result also sets Status to NOT_SUPPORTED, while a
        /// true result leaves Status as it was.
        /// </summary>
        private bool UltracalIsSupported
        {
            get
            {
                var dataSource = false;
                var rawDataSourceTrunk = (ICoreLogicTrunk)CoreDsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
                if ( rawDataSourceTrunk != null )
                {
                    var rawDataSource = (IRawDataSource) rawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
                    if (rawDataSource != null)
                    {
                        dataSource = rawDataSource.SupportsUltracal;
                    }
                }
                if (!dataSource)
                {
                    Status = CalibrationStatus.NOT_SUPPORTED;
                }
                return dataSource;
            }
        }

        /// <summary>
        /// On first use, resolves ULTRACAL and ULTRACAL_CLIENT, registers the router with the
        /// notifier, calls EventRefresh with the router, and then registers this object for
        /// ultracal callbacks; later calls return the cached interface.
        /// </summary>
        private IUltracal CoreUltracal
        {
            get
            {
                if (_ultracal != null) return _ultracal;
                _ultracal = (IUltracal)CoreDsTrunk.GetInterfaceX(DataSourceInterfaces.ULTRACAL.ToString());
                if (_ultracal == null)
                {
                    throw new AutomationCoreCorruptionException(DataSourceInterfaces.ULTRACAL.ToString());
                }
                _uNotifier = (IUltracalNotification)CoreDsTrunk.GetInterfaceX(DataSourceInterfaces.ULTRACAL_CLIENT.ToString());
                if (_uNotifier == null)
                {
                    throw new AutomationCoreCorruptionException(DataSourceInterfaces.ULTRACAL_CLIENT.ToString());
                }
                _uNotifier.AddCallback(_router);
                _uNotifier.EventRefresh(_router);
                _ultracal.AddCallback(this);
                return _ultracal;
            }
        }

        private IAutoX CoreAutoX
        {
            get
            {
                if (_autoX != null) return _autoX;
                _autoX = (IAutoX)CoreDsTrunk.GetInterfaceX(DataSourceInterfaces.AUTOX.ToString());
                if (_autoX == null)
                {
                    throw new AutomationCoreCorruptionException(DataSourceInterfaces.AUTOX.ToString());
                }
                return _autoX;
            }
        }

        private ISetupEGB CoreSetupEGB
        {
            get
            {
                if (_setupEGB != null) return _setupEGB;
                _setupEGB = (ISetupEGB)CoreDsTrunk.GetInterfaceX(DataSourceInterfaces.SETUP_EGB.ToString());
                if (_setupEGB == null)
                {
                    throw new AutomationCoreCorruptionException(DataSourceInterfaces.SETUP_EGB.ToString());
                }
                return _setupEGB;
            }
        }

        /// <summary>
        /// Throws unless the sender is an IUltracal. A blocked beam triggers another EventRefresh
        /// through the router and leaves Status alone, while an unblocked beam sets BEAM_DETECTED
        /// and raises the event. Uses _uNotifier, which CoreUltracal sets.
        /// </summary>
        public void BeamDetectionChange(object sender)
        {
            var calibration = sender as IUltracal;
            if (calibration == null)
                throw new InvalidOperationException("Expecting and IUltracal here");

            if (calibration.BeamBlocked)
            {
                _uNotifier.EventRefresh(_router);
            }
            else
            {
                Status = CalibrationStatus.BEAM_DETECTED;
                FireStatusChanged();
            }
        }
    }
}
