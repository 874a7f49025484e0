/*
 * Exposes the current raw data source's trigger-in delay range, delay, enable flag and polarity to
 * scripts. The data source trunk is resolved once in the constructor, and the consumer is resolved
 * on first use and cached. The trigger interface, though, is fetched again from the consumer's raw
 * data source trunk on every property access, so each call reflects whichever raw source is
 * current at that moment. A missing data source trunk or consumer throws
 * AutomationCoreCorruptionException.
 */
using System;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    /// <summary>
    /// Scripting facade for trigger-in delay, enable and polarity; with no trigger interface,
    /// getters return 0, false or empty and setters do nothing.
    /// </summary>
    public class AutomationDataSourceExternalTrigger : SingletonRefObject, IADataSourceExternalTrigger
    {
        private readonly ISupportGetInterfaceX _dsTrunk;
        private IConsumer _consumer;

        public AutomationDataSourceExternalTrigger(ICoreLogicTrunk trunk)
        {
            // The as cast yields null both when the lookup returns nothing and when it returns
            // another type, so either case throws below.
            _dsTrunk = trunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;

            if (_dsTrunk == null)
                throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));
        }

        public double DelayMax
        {
            get
            {
                if (Trigger == null)
                    return 0;
                double rtn, temp;
                String tempString;
                // The range call returns min, max and units together; only the needed one is kept.
                Trigger.GetTriggerInDelayRange(out temp, out rtn, out tempString);
                return rtn;
            }
        }

        public double DelayMin
        {
            get
            {
                if (Trigger == null)
                    return 0;
                double rtn, temp;
                String tempString;
                // This is the same range call as in DelayMax, but here the first out value, the
                // minimum, is kept.
                Trigger.GetTriggerInDelayRange(out rtn, out temp, out tempString);
                return rtn;
            }
        }

        public string DelayUnits
        {
            get
            {
                if (Trigger == null)
                    return string.Empty;
                String rtn;
                double temp1, temp2;
                Trigger.GetTriggerInDelayRange(out temp1, out temp2, out rtn);
                return rtn;
            }
        }

        public double Delay { get { return Trigger?.TriggerInDelay ?? 0; } set { if (Trigger != null) Trigger.TriggerInDelay = value; } }

        public bool TriggerIn
        {
            get { return Trigger?.TriggerIn ?? false; }
            set { if ( Trigger != null ) Trigger.TriggerIn = value; }
        }

        public ATriggerPolarity Polarity
        {
            get
            {
                if (Trigger != null)
                {
                    // Any polarity other than Negative is reported as Positive, and with no
                    // trigger the answer defaults to Negative.
                    if (Trigger.TriggerInPolarity != TriggerPolarity.Negative)
                        return ATriggerPolarity.Positive;
                }
                return ATriggerPolarity.Negative;
            }
            set
            {
                if ( Trigger != null )
                    Trigger.TriggerInPolarity = ((int) value == 0) ? TriggerPolarity.Negative : TriggerPolarity.Positive;
            }
        }
        /// <summary>
        /// When RawDataSourceTrunk is null the ?. yields null, so every caller takes its no-trigger
        /// branch. The result is not cached, so a change of raw source is picked up.
        /// </summary>
        private ITrigger Trigger => Consumer.RawDataSourceTrunk?.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as ITrigger;
        
        private IConsumer Consumer
        {
            get
            {
                // Only a successful lookup is cached. A failed one leaves _consumer null and
                // throws, so the next access tries again.
                if (_consumer != null)
                    return _consumer;
                _consumer = _dsTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

                if (_consumer == null)
                    throw new AutomationCoreCorruptionException(DataSourceInterfaces.CONSUMER.ToString());

                return _consumer;
            }
        }
    }
}
