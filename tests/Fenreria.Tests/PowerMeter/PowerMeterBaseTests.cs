using System;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.PowerMeter;
using Xunit;

namespace Fenreria.Tests.PowerMeter
{
    /// <summary>
    /// PowerMeterBase's units, which the drivers' readings carry (068 and 069 prefix them, "mJ", "kW").
    /// </summary>
    public class PowerMeterBaseTests
    {
        /// <summary>
        /// Only the units string matters to these tests; the other fields are fixed.
        /// </summary>
        private static PowerMeterBase MeterReading(string units) =>
            new PowerMeterBase { Reading = new _MeasureArrivedStruct(0, 0, 0, 1, units, 0) };

        [Fact]
        public void TheUnitsOfAReading_GiveItsBaseAndPrefix_AndAnUnknownBaseIsRefused()
        {
            // "mJ" splits into a milli prefix and an energy base; "W" has no prefix and is power.
            var prefixed = MeterReading("mJ");
            Assert.Equal(EnergyUnitBase.Energy, prefixed.PowerMeterUnitBase);
            Assert.Equal(EnergyUnitQuantifier.Milli, prefixed.PowerMeterUnitQuantifier);

            var bare = MeterReading("W");
            Assert.Equal(EnergyUnitBase.Power, bare.PowerMeterUnitBase);
            Assert.Equal(EnergyUnitQuantifier.None, bare.PowerMeterUnitQuantifier);

            // The refusal comes when the base is read, not when the reading is set.
            Assert.Throws<InvalidOperationException>(() => MeterReading("mV").PowerMeterUnitBase);
        }
    }
}
