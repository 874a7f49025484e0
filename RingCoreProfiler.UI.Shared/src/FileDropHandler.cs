/*
 * Lets files dragged in from outside be opened as data. It checks the first dropped path against
 * the data file handler and the OpenData command, shows a copy overlay while dragging, and on drop
 * executes OpenData for that path.
 */
using EvsaLix;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Views;
using System;
using System.Windows;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;

namespace RingCoreProfiler.UI.Shared
{
    public class FileDropHandler : IDropHandler, IDropTarget
    {
        private readonly IFileOperationHandler _dataHandler;

        public FileDropHandler(IPersistenceFactory persistenceFactory)
        {
            if (persistenceFactory == null)
                throw new ArgumentNullException(nameof(persistenceFactory));
            _dataHandler = persistenceFactory.GetFileOperationHandler(PersistenceType.Data);
        }

        /// <summary>
        /// Accepts a drop only when the data file handler can open the path and OpenData reports it
        /// can execute. Requery is invalidated first so that check uses fresh command state.
        /// </summary>
        public bool CanHandleDrop(IDropInfo dropInfo)
        {
            var filePath = GetFirstFilePath(dropInfo.Data as IDataObject);
            if (filePath == null)
                return false;

            CommandManager.InvalidateRequerySuggested();
            return _dataHandler.CanOpenFile(filePath) && DataCommands.OpenData.InvokeCanExecute(new FileLoadRequest((FilePath)filePath, false), null);
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // Always shows Copy with the overlay adorner, whatever is being dragged.
            dropInfo.Effects = DragDropEffects.Copy;
            dropInfo.DropTargetAdorner = typeof(FileDropOverlayAdorner);
        }

        public void Drop(IDropInfo dropInfo)
        {
            var filePath = GetFirstFilePath(dropInfo.Data as IDataObject);
            if (filePath == null)
                return;

            if (_dataHandler.CanOpenFile(filePath))
                DataCommands.OpenData.InvokeExecute(new FileLoadRequest((FilePath)filePath, false), null);


            // Refreshes command CanExecute states after the drop.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only the first of several dropped files is used. Without file-drop data the result is
        /// string.Empty.
        /// </summary>
        private string GetFirstFilePath(IDataObject data)
        {
            if (data != null && data.GetDataPresent(DataFormats.FileDrop))
            {
                var fileNames = data.GetData(DataFormats.FileDrop) as string[];
                return (fileNames != null && fileNames.Length > 0)
                    ? fileNames[0]
                    : string.Empty;
            }
            return string.Empty;
        }
    }
}
