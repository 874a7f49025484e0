/*
 * Declares loading and saving of data, each through a file path.
 */
namespace RingCoreProfiler.Interfaces.UI
{
    public interface IDataPersister
    {
        void LoadData( string filePath );
        void SaveData( string filePath );
    }
}
