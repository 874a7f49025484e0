/*
 * Gathers camera details once at construction. Firmware and pixel scale strings come from the raw
 * data source when it also implements IQuabevelInfo, and the maximum resolution comes from the
 * frame format controller's current format. All properties are getter-only over fields set in the
 * constructor, so they do not change afterwards.
 */
using System;
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces.Quabevel;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Controllers;

namespace RingCoreProfiler.Source.Quabevel.UI.ViewModels
{
    public class QuabevelInfoViewModel : ViewModelBase
    {
        private readonly IQuabevelRawDataSource _quabevelRawDataSource;
        private readonly string _resolution;

        public QuabevelInfoViewModel(
            IQuabevelRawDataSource quabevelRawDataSource,  IFrameFormatController frameFormatController)
        {
            // Both dependencies are required, and a null for either throws ArgumentNullException.
            if (frameFormatController == null)
                throw new ArgumentNullException(nameof(frameFormatController));

            _quabevelRawDataSource =
                quabevelRawDataSource ?? throw new ArgumentNullException(nameof(quabevelRawDataSource));
            
            // A source without IQuabevelInfo leaves a default-constructed version, so firmware and
            // pixel scale show whatever its defaults hold.
            var version = new LucamFormattedVersion();
            if (_quabevelRawDataSource is IQuabevelInfo quabevelInfo)
            {
                version = quabevelInfo.LucamInfo;
            }

            _pixelScaleXString = version.pixelScaleX;
            _pixelScaleYString = version.pixelScaleY;
            _firmwareVersion = version.firmware;

            var currentRawFormat = frameFormatController.CurrentFormat;
            // Uses the format's maximum size, not its current size. For example, MaxWidth 1280 and
            // MaxHeight 1024 give "1280 x 1024", while a null current format gives "Unknown".
            _resolution = currentRawFormat != null ? $"{currentRawFormat.MaxWidth} x {currentRawFormat.MaxHeight}" : "Unknown";
        }

        public string FirmwareVersion => _firmwareVersion ;

        public string PixelScaleX => _pixelScaleXString;
        public string PixelScaleY => _pixelScaleYString;

        public string Resolution => _resolution;

        private string _pixelScaleXString;
        private string _pixelScaleYString;
        private string _firmwareVersion;
    }
}
