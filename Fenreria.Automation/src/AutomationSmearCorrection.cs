/*
 * Lets automation callers switch the data source's smear correction on and off. The constructor
 * only stores the trunk. The data source trunk and the smear corrector are resolved on first use
 * of On and then cached. If either cannot be found, AutomationCoreCorruptionException is thrown at
 * that point rather than at construction.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationSmearCorrection: SingletonRefObject, IASmearCorrection
    {
        private ISupportGetInterfaceX _coreTrunk;
        private ISmearCorrection _coreSmearCorrection;
        private ISupportGetInterfaceX _coreDSTrunk;
        public AutomationSmearCorrection(ISupportGetInterfaceX trunk)
        {
            _coreTrunk = trunk;
        }

        /// <summary>
        /// Both get and set trigger the lazy lookups, so either can throw the first time it is
        /// used.
        /// </summary>
        public bool On
        {
            get { return CoreSmearCorrection.On; }
            set { CoreSmearCorrection.On = value; }
        }

        /// <summary>
        /// Caches only a successful lookup, so a failure is retried on the next access.
        /// </summary>
        private ISupportGetInterfaceX CoreDSTrunk
        {
            get
            {
                if (_coreDSTrunk == null)
                {
                    _coreDSTrunk = _coreTrunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ISupportGetInterfaceX;
                    if (_coreDSTrunk == null)
                    {
                        throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));
                    }
                }
                return _coreDSTrunk;
            }
        }

        /// <summary>
        /// Depends on CoreDSTrunk, so the data source trunk is resolved first and its failure
        /// surfaces here.
        /// </summary>
        private ISmearCorrection CoreSmearCorrection
        {
            get
            {
                if (_coreSmearCorrection == null)
                {
                    _coreSmearCorrection = CoreDSTrunk.GetInterfaceX(DataSourceInterfaces.SMEAR_CORRECTOR.ToString()) as ISmearCorrection;
                    if(_coreSmearCorrection == null)
                    {
                        throw new AutomationCoreCorruptionException(DataSourceInterfaces.SMEAR_CORRECTOR.ToString());
                    }
                }
                return _coreSmearCorrection;
            }
        }

    }
}
