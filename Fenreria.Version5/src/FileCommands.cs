using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Setup;

namespace Fenreria.BeamGage.UI
{
    /// <summary>
    /// What the main window's menu (Main) hands the data and setup managers once its dialogs have the
    /// user's choices. It takes no WPF type, so that it runs beneath the window.
    /// </summary>
    public static class FileCommands
    {
        /// <summary>
        /// Saves the frame buffer's frames to a data file, as the save dialog chose them: the whole buffer,
        /// or a count of frames from a slot, each as TIFF or as its pixels. The data manager does not
        /// overwrite a file that exists (its status is then APPEND_OVERWRITE): the user is asked, and the file
        /// is appended to, or written anew from its setup (Configuration, which truncates it and writes the
        /// frames from the first); with no answer it stays as it is.
        /// </summary>
        public static void SaveData(IDataManager dataManager, string fileName, bool allFrames, int startFrame, ulong count, bool asTiff,
                                    Func<AppendOverwrite?> askAppendOrOverwrite)
        {
            dataManager.DataType = asTiff ? FrameDataType.Tiff : FrameDataType.IntegerArray;
            // As the automation saves: a start and count of 0 save the whole buffer.
            dataManager.SetRange(allFrames ? 0 : (ulong)startFrame, allFrames ? 0 : count, startFrame);
            dataManager.Save(fileName);
            if (dataManager.Status != FileManagerStatus.APPEND_OVERWRITE)
            {
                return;
            }

            var choice = askAppendOrOverwrite();
            if (choice != null)
            {
                dataManager.Save(fileName, choice == AppendOverwrite.Append ? AppendOverwrite.Append : AppendOverwrite.Configuration);
            }
        }

        /// <summary>
        /// Loads a data file's frames into the frame buffer from a slot, as the load dialog chose them: all of
        /// them, or a count of them from a record, as App loads a data file named on the command line. (Whether
        /// the file's settings are loaded too the dialog has told the data manager.)
        /// </summary>
        public static void LoadData(IDataManager dataManager, string fileName, bool allFrames, ulong startRecord, ulong count, int startFrame)
        {
            dataManager.FileName = fileName;
            dataManager.SetRange(allFrames ? 1 : startRecord, allFrames ? dataManager.NumFrames : count, startFrame);
            dataManager.Load(fileName);
        }

        /// <summary>
        /// On closing, the setup that the user is asked to save the program's state to: none (null) while the
        /// state is the setup's as it was saved, an empty name where no setup was saved or loaded.
        /// </summary>
        public static string SetupToSave(ISetupManager setupManager) =>
            setupManager.StatesDiffer() ? setupManager.CurrentWorkingFile : null;
    }
}
