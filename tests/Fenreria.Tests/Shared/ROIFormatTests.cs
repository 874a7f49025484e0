using Fenreria.Shared;
using Xunit;

namespace Fenreria.Tests.Shared
{
    public class ROIFormatTests
    {
        /// <summary>
        /// The percentages read back are the ones written, as a region written back unchanged
        /// keeps its pixels.
        /// </summary>
        [Fact]
        public void ARegionsPercentages_WrittenBackAsRead_LeaveItAsItWas()
        {
            var roi = new ROIFormat(29, 120, 40, 58, 1) { MaxWidth = 100, MaxHeight = 480 };

            roi.PercentWidth = roi.PercentWidth;
            roi.PercentHeight = roi.PercentHeight;
            roi.PercentXOffset = roi.PercentXOffset;
            roi.PercentYOffset = roi.PercentYOffset;

            Assert.Equal((29, 120, 40, 58), (roi.Width, roi.Height, roi.XOffset, roi.YOffset));
            roi.PercentWidth = 0.25;
            Assert.Equal(25, roi.Width);
        }
    }
}
