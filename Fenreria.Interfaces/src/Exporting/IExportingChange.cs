/*
 * One-way export notifications for a bad base name, an existing file, a read-only file or a failed
 * save, and for a change to the export-all-frames setting.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Exporting
{
    public interface IExportingChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void ExportBaseNameError(object sender);

        [OneWay]
        void ExportFileExistsError(object sender);

        [OneWay]
        void ExportReadOnlyError(object sender);

        [OneWay]
        void ExportSaveError(object sender);

        [OneWay]
        void ExportAllFramesChanged(object sender);
    }
}
