using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Add this to a ICalculate to make it Programmable, that is, when connected to the serial or TCP headers it will 
    /// upload settings.
    /// Design note: it's less effort to invoke this via an interface subclass than extend some TCP helper to determine if 
    /// instances are IStatistic* and combine that with table dispatch, so that's why this depends on an interface subclass
    /// to determine whether or not one is programmable.
    /// </summary>
    public interface IProgrammableCalculation : IPersistent
    {
        /// <summary>
        /// Applies settings received over serial or TCP.
        /// </summary>
        void SetProgrammableSettings(IPersistentStateDictionary nodes);
        /// <summary>
        /// Returns the current settings for upload.
        /// </summary>
        IPersistentStateDictionary GetProgrammableSettings();
    }
}
