using System.Threading.Tasks;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.Results.Translation;
using Xunit;

namespace Fenreria.Tests.Results
{
    /// <summary>
    /// Units as the translation provider hands them out: the pixel scale and the bit shift reach
    /// the translators through the full frame's result values, as the result flow sends them.
    /// </summary>
    public class TranslatorTests
    {
        /// <summary>
        /// The values are awaited in so that the pixel scale and shift are known before any
        /// translator is asked.
        /// </summary>
        private static async Task<TranslationProvider> ProviderWith(double pixelScale, int shift)
        {
            var provider = new TranslationProvider();
            await provider.HandleValues(new ResultValueCollection
            {
                ResultValue.Create(ResultIdentifiers.PixelScale.ForAperture(ApertureName.Full), pixelScale),
                ResultValue.Create(ResultIdentifiers.Shift.ForAperture(ApertureName.Full), shift),
            });
            return provider;
        }

        [Fact]
        public async Task A_width_in_pixels_is_shown_in_the_chosen_length_unit_and_read_back()
        {
            var provider = await ProviderWith(5.5, 0);
            var width = (ILengthTranslator)provider.GetTranslator(ResultType.BeamWidth);

            provider.Settings.BeamWidthUnits = LengthUnits.Millimeters;
            // 10 pixels at 5.5 microns each make 55 microns, which is 0.055 mm; translating back
            // gives 10.
            Assert.Equal(0.055, width.Translate(10), 12);
            Assert.Equal(10, width.TranslateToBase(0.055), 9);
            Assert.Equal("mm", width.Units);

            provider.Settings.OpticalScaleMultiplier = 2;
            provider.Settings.BeamWidthUnits = LengthUnits.Inches;
            // The multiplier scales lengths: 10 * 5.5 * 2 = 110 microns, over 25400 microns to the
            // inch.
            Assert.Equal(10 * 5.5 * 2 / 25400, width.Translate(10), 6);

            // Pixels ignore both the pixel pitch and the optics.
            provider.Settings.BeamWidthUnits = LengthUnits.Pixels;
            Assert.Equal(10, width.Translate(10));
        }

        [Fact]
        public async Task The_y_axis_grows_upwards_from_the_origin()
        {
            var provider = await ProviderWith(2, 0);
            var y = (YCoordinateTranslator)provider.GetTranslator(ResultType.YCoordinate);
            provider.Settings.BeamWidthUnits = LengthUnits.Microns;
            // Y is measured up from the origin row: (100 - 80) * 2 = 40 microns, and row 120 lies
            // 40 microns below.
            y.ChangeOrigin(100);

            Assert.Equal(40, y.Translate(80), 9);
            Assert.Equal(-40, y.Translate(120), 9);
            // Back again: 100 - 40 / 2 = 80.
            Assert.Equal(80, y.TranslateToBase(40), 9);
        }

        [Fact]
        public async Task A_power_is_shown_with_the_chosen_prefix_and_counts_lose_the_shift()
        {
            // A shift of 2 divides counts by 4, so 8 becomes 2.
            var provider = await ProviderWith(1, 2);
            var pe = (PowerEnergyTranslator)provider.GetTranslator(ResultType.PowerEnergy);

            // Without an energy monitor values are counts, shifted back by the data's bit shift.
            Assert.Equal(2, pe.Translate(8));
            Assert.Equal("cnts", pe.Units);

            pe.ChangeEnergyType(EnergyMonitorType.Watts);
            provider.Settings.PowerEnergyQuantifier = EnergyUnitQuantifier.Milli;
            // 0.002 W in milliwatts is 2.
            Assert.Equal(2, pe.Translate(0.002), 12);
            Assert.Equal("mW", pe.Units);
            Assert.Equal(0.002, pe.TranslateToBase(2), 12);

            pe.ChangeEnergyType(EnergyMonitorType.Joules);
            // TranslateToBase takes the prefix it is given, so 5 microjoules = 5e-6 J. Units keeps
            // the milli prefix chosen above.
            Assert.Equal(5e-6, pe.TranslateToBase(5, EnergyUnitQuantifier.Micro), 15);
            Assert.Equal("mJ", pe.Units);
        }

        [Fact]
        public async Task A_fraction_is_shown_as_a_percentage_in_its_default_format()
        {
            var provider = await ProviderWith(1, 0);
            var percent = provider.GetTranslator(ResultType.Percentage);

            // Both sides are formatted in the current culture, so the comparison holds whatever
            // its decimal mark.
            Assert.Equal(25.0.ToString("f5"), percent.Translate(0.25).ToString(percent.DefaultFormat));
            Assert.Equal("%", percent.Units);
        }
    }
}
