/*
 * Saves a frame buffer image through the core IExporting interface, which is resolved by name on
 * first use and cached. The four-argument Save2DImage sets the file name and stops early if the
 * exporter then reports a status other than GOOD. Otherwise it remembers the format and calls the
 * two-argument overload, which also reuses that format for later saves. Results are translated
 * from ExportingStatus into AExportStatus.
 */
using System;
using System.Drawing.Imaging;
using Fenreria.Interfaces.Exporting;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationExport : SingletonRefObject, IAExport
    {
        private readonly ICoreLogicTrunk _coreTrunk;
        private IExporting _export;
        /// <summary>
        /// Only the four-argument Save2DImage sets this, after the file name passes; the
        /// two-argument overload reads it.
        /// </summary>
        private AExportFormat _format;

        public AutomationExport(ICoreLogicTrunk trunk)
        {
            _coreTrunk = trunk;
        }

        public AExportStatus Save2DImage(String fileName, uint extNumber, uint frameBufferIndex, AExportFormat format)
        {
            CoreExporter.ExportFileName = fileName;
            // Returning early leaves the previously remembered format unchanged.
            if (CoreExporter.Status != ExportingStatus.GOOD)
                return Status;
            _format = format;
            return Save2DImage(extNumber, frameBufferIndex);
        }

        /// <summary>
        /// ASCII goes to SaveAscii, and every other format except NONE goes through GetFormat. The
        /// uint arguments are cast to int, which in an unchecked context turns 2147483648 into
        /// -2147483648.
        /// </summary>
        public AExportStatus Save2DImage(uint extNumber, uint frameBufferIndex)
        {
            switch (_format)
            {
                case AExportFormat.NONE:
                    throw new InvalidOperationException("No format set: Use 'Save2DImage(String , uint, uint, AExportFormat)'");
                case AExportFormat.ASCII:
                    CoreExporter.SaveAscii((int) extNumber, (int) frameBufferIndex);
                    break;
                default:
                    CoreExporter.Save2DImage((int)extNumber, (int)frameBufferIndex, GetFormat(_format));
                    break;
            }

            return Status;
        }
        
        /// <summary>
        /// Only the five image formats map to System.Drawing types; anything else, such as ASCII or
        /// NONE, throws.
        /// </summary>
        private ImageFormat GetFormat(AExportFormat format)
        {
            switch (format)
            {
                case AExportFormat.BMP:
                    return ImageFormat.Bmp;
                case AExportFormat.JPEG:
                    return ImageFormat.Jpeg;
                case AExportFormat.GIF:
                    return ImageFormat.Gif;
                case AExportFormat.PNG:
                    return ImageFormat.Png;
                case AExportFormat.TIFF:
                    return ImageFormat.Tiff;
                default:
                    throw new InvalidOperationException(string.Format("GetFormat should never be called with the format {0}", format));
            }
        }

        private IExporting CoreExporter
        {
            get
            {
                if (_export != null)
                    return _export;
                _export = (IExporting) _coreTrunk.GetInterfaceX("EXPORTING");
                if (_export == null)
                {
                    throw new AutomationCoreCorruptionException("EXPORTING");
                }
                return _export;
            }
        }

        /// <summary>
        /// INTERNAL_ERROR is reported as NO_IMAGE, and any status not listed, including GOOD,
        /// becomes GOOD.
        /// </summary>
        private AExportStatus Status
        {
            get
            {
                switch (CoreExporter.Status)
                {
                    case ExportingStatus.BAD_FILE:
                        return AExportStatus.BAD_FILE;
                    case ExportingStatus.BAD_FRAME_NUM:
                        return AExportStatus.BAD_FRAME_NUM;
                    case ExportingStatus.BASE_FILE_EXISTS:
                        return AExportStatus.BASE_FILE_EXISTS;
                    case ExportingStatus.BASE_FILE_IS_DIRECTORY:
                        return AExportStatus.BASE_FILE_IS_DIRECTORY;
                    case ExportingStatus.INTERNAL_ERROR:
                        return AExportStatus.NO_IMAGE;
                    case ExportingStatus.NO_FILE_NAME:
                        return AExportStatus.NO_FILE_NAME;
                    case ExportingStatus.NO_IMAGE:
                        return AExportStatus.NO_IMAGE;
                    case ExportingStatus.READ_ONLY:
                        return AExportStatus.READ_ONLY;
                    default:
                        return AExportStatus.GOOD;
                }
            }
        }
    }
}
