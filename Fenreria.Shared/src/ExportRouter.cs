/*
 * Reports export problems, each through its own event: a save failure, a file that already exists,
 * a bad base name and a read-only target. Changes of the all-frames setting have their own event
 * too. The methods pass the sender through, and the router neither retries nor records errors.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Exporting;
using System;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class ExportRouter : SingletonRefObject, IExportingChange, IServerChange, IUniqueKey
    {
        public void ExportSaveError(object sender)
        {
            // With no subscriber the error report is dropped silently, so the caller cannot tell
            // from this call whether anyone saw it.
            ErrorExportSave?.Invoke(sender);
        }

        public void ExportFileExistsError(object sender)
        {
            ErrorExportFileExists?.Invoke(sender);
        }

        public void ExportBaseNameError(object sender)
        {
            ErrorExportBaseName?.Invoke(sender);
        }

        public void ExportReadOnlyError(object sender)
        {
            ErrorExportReadOnly?.Invoke(sender);
        }

        public void ExportAllFramesChanged(object sender)
        {
            // This is the only notice here that is not an error. A handler reads the new
            // all-frames setting from the sender.
            ExportAllFramesChange?.Invoke(sender);
        }

        public event Void_Object ErrorExportSave;

        public event Void_Object ErrorExportFileExists;  
        
        public event Void_Object ErrorExportBaseName;  
        
        public event Void_Object ErrorExportReadOnly;  
        
        public event Void_Object ExportAllFramesChange;

        public string UniqueKey => _uniqueKey;
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
    }
}
