/*
 * Extends the file manager contract for data files with loading and saving by name, a frame count,
 * a frame range, progress and buffer figures.
 */
using EvsaLix.Application;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.Setup
{
    public interface IDataManager: IFileManager
    {
        void Load(string fileName);

        /// <summary>
        /// Unlike IFileManager.Save(string), this overload also takes an AppendOverwrite choice.
        /// </summary>
        void Save(string fileName, AppendOverwrite overWrite);

        string FileName
        {
            get; set;
        }

        ulong NumFrames
        {
            get;
        }

        /// <summary>
        /// Start and count are unsigned 64-bit like NumFrames, while fbSlot and CurrentFrame are
        /// plain int.
        /// </summary>
        void SetRange(ulong start, ulong count, int fbSlot);

        void ClearRange();

        double DataPercentage
        {
            get;
        }

        int CurrentFrame
        {
            get;
        }

        bool LoadSettings
        { 
            get; set;
        }

        int BufferSize
        {
            get;
        }

        /// <summary>
        /// ISetupManager declares the same property, so a class implementing both can meet the two
        /// with one public property.
        /// </summary>
        ApplicationTypes PersistedAppType
        {
            get;
        }
    }
}
