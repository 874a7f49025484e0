/*
 * Contract for saving data to a file and loading it back, with each call reporting an
 * ASaveLoadStatus.
 */
namespace Fenreria.Automation
{
    public interface IASaveLoadData
    {
        ASaveLoadStatus SaveData(string fileName, bool compressedFormat = true);
        /// <summary>
        /// Saves only count items beginning at start; compressed format is the default.
        /// </summary>
        ASaveLoadStatus SaveData(string fileName, ulong start, ulong count, bool compressedFormat = true);
        ASaveLoadStatus LoadData(string fileName, bool loadSettings = true);
        ASaveLoadStatus LoadData(string fileName, ulong start, ulong count, bool loadSettings = true);
    }

}
