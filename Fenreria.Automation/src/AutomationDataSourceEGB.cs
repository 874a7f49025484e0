/*
 * Reads and writes exposure, gain and black level on the current raw data source's EGB interface,
 * and reports the range, step and units of each. The data source trunk is resolved in the
 * constructor and the consumer on first use. The EGB interface is looked up again on every access,
 * so it follows whatever raw data source trunk the consumer exposes at that moment. Each range
 * query refills shared fields through GetRange and returns one of them.
 */
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationDataSourceEGB : SingletonRefObject, IADataSourceEGB
    {
        private readonly ICoreLogicTrunk _dsTrunk;
        private IConsumer _consumer;
        /// <summary>
        /// GetRange fills these on every query; they hold only the last designator's values and act
        /// as no cache.
        /// </summary>
        private double _min, _max, _increment;
        private string _units = System.String.Empty;

        public AutomationDataSourceEGB(ISupportGetInterfaceX trunk)
        {
            _dsTrunk = trunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
            if (_dsTrunk == null)
                throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));
        }

        public double RangeMax(EGBDesignator egb)
        {
            GetRange(egb);
            return _max;
        }

        public double RangeMin(EGBDesignator egb)
        {
            GetRange(egb);
            return _min;
        }
        
        public double Increment (EGBDesignator egb)
        {
            GetRange(egb);
            return _increment;
        }

        public string Units(EGBDesignator egb)
        {
            GetRange(egb);
            return _units;
        }

        /// <summary>
        /// With no EGB, all four values become zero or empty. Designators other than EXPOSURE and
        /// GAIN are treated as black level, whose integer range is widened to double with a fixed
        /// step of 1 and no units.
        /// </summary>
        private void GetRange(EGBDesignator egb)
        {
            if (EGB == null)
            {
                _min = 0;
                _max = 0;
                _increment = 0;
                _units = System.String.Empty;
                return;
            }
            switch (egb)
            {
                case EGBDesignator.EXPOSURE:
                {
					EGB.GetExposureRange(out _min, out _max, out _increment, out _units);
					break;
				}
                case EGBDesignator.GAIN:
                {
					EGB.GetGainRange(out _min, out _max, out _increment, out _units);
					break;
				}
                default:
                {
					int tempMin, tempMax;
					EGB.GetBlacklevelRange(out tempMin, out tempMax);
					_min = tempMin;
					_max = tempMax;
					_units = System.String.Empty;
					_increment = 1;
					break;
				}
            }
        }

        /// <summary>
        /// Does nothing without an EGB; the black level branch truncates toward zero, so 3.7 is
        /// written as 3.
        /// </summary>
        public void Set(EGBDesignator egb, double value)
        {
            if (EGB == null) return;
            switch (egb)
            {
                case EGBDesignator.EXPOSURE:
					EGB.Exposure = value;
					break;
                case EGBDesignator.GAIN:
					EGB.Gain = value;
					break;
                default:
                    EGB.Blacklevel = (int)value;
					break;
            }
        }

        /// <summary>
        /// Returns 0 without an EGB, and the integer black level is widened to double.
        /// </summary>
        public double Get(EGBDesignator egb)
        {
			if (EGB == null)
				return 0;
            switch (egb)
            {
                case EGBDesignator.EXPOSURE:
					return EGB.Exposure;
                case EGBDesignator.GAIN:
					return EGB.Gain;
                default:
                    return EGB.Blacklevel;
            }
        }

        /// <summary>
        /// A null raw data source trunk, or an object that is not an IEGB, yields null, which the
        /// callers treat as no EGB.
        /// </summary>
        private IEGB EGB => Consumer.RawDataSourceTrunk?.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
        
        private IConsumer Consumer
        {
            get
            {
                if (_consumer != null)
                    return _consumer;
                _consumer = _dsTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

                if ( _consumer == null )
                    throw new AutomationCoreCorruptionException(DataSourceInterfaces.CONSUMER.ToString());

                return _consumer;
            }
        }
    }
}
