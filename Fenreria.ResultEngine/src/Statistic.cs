/*
 * Adds an on/off switch to StatisticBase: enabling subscribes ResultChange to the base's _router,
 * and disabling unsubscribes it.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    public class Statistic : StatisticBase
    {
        private bool _enabled;

        public Statistic(IResult result, ISupportInterfaceX engine, int capacity=100) 
            :base(result, engine, capacity )
        {

        }

        public override bool Enabled
        {
            get { return _enabled; }
            set 
            {
                // Repeated sets with the same value return early, so the handler is never attached
                // twice or detached when absent.
                if( _enabled == value )
                    return;

                if (value)
                    _router.ResultChange += ResultChange;
                else
                    _router.ResultChange -= ResultChange;

                _enabled = value;
            }
        }
    }
}
