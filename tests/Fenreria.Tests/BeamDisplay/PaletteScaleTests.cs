using Fenreria.BeamDisplay;
using Xunit;

namespace Fenreria.Tests.BeamDisplay
{
    public class PaletteScaleTests
    {
        /// <summary>
        /// The 2D display's scale from 20 % to 80 % of a frame's full scale, with the display's 140
        /// colours: the first and last colour mark values beyond the scale's ends, the others share
        /// the scale between them.
        /// </summary>
        [Fact]
        public void A_palette_takes_its_ends_for_the_scales_minimum_and_maximum_and_splits_the_range_between()
        {
            var minimum = PaletteScale.Minimum(20);
            var maximum = PaletteScale.Maximum(80, 0);

            Assert.Equal(0, PaletteScale.Index((int)minimum - 1, 140, minimum, maximum));
            Assert.Equal(1, PaletteScale.Index((int)minimum + 1, 140, minimum, maximum));
            Assert.Equal(69, PaletteScale.Index((int)((minimum + maximum) / 2) - 1, 140, minimum, maximum));
            Assert.Equal(138, PaletteScale.Index((int)maximum - 1, 140, minimum, maximum));
            Assert.Equal(139, PaletteScale.Index((int)maximum, 140, minimum, maximum));
            // A frame's subtraction offset lowers the maximum by as much.
            Assert.Equal(139, PaletteScale.Index((int)maximum - 1000, 140, minimum, PaletteScale.Maximum(80, 1000)));
        }
    }
}
