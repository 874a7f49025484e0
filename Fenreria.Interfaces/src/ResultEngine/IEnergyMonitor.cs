using System.Linq;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSource;
using EvsaLix.Extensions;
using Fenreria.Interfaces.Frame;
using EvsaLix.Results;
using EvsaLix.Results.Translation;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Supplies the power or energy reading used to scale results.
    /// </summary>
    public interface IEnergyMonitor : ISupportServerChange, IReceiveFrames
    {
        EnergyMonitorType EMType { get; }

        /// <summary>
        /// Gets the current setting of the selected energy source
        /// </summary>
        /// <returns>The current setting</returns>
        double Setting { get; }

        /// <summary>
        /// Gets the current energy source of iScan
        /// </summary>
        /// <returns>The current energy source</returns>
        EnergySource Source { get; set; }

        /// <summary>
        /// Gets the current multiplier of the setting.  I.e. the value that 
        /// the setting is multiplied by to get to WATt.
        /// When setting is a pulse, the multiplier 1.0 by definition.
        /// </summary>
        /// <returns>The current multiplier</returns>
        double Multiplier { get; }

        /// <summary>
        /// The current power m or the pulse energy J
        /// </summary>
        /// <returns></returns>
        double Reading { get; }

        /// <summary>
        /// Set the energy monitor settings from the UI
        /// </summary>
        /// <param name="setting">The power that the user set</param>
        /// <param name="b">The base units set by the user</param>
        /// <param name="q">The quantifier set by the user</param>
        void SetUserSettings(double setting, EnergyUnitBase b, EnergyUnitQuantifier q);
    }
}
