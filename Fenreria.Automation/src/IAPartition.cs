/*
 * Creates, deletes and renames result partitions; AutomationPartition uses the active partition
 * when Delete or Rename get a null name.
 */
namespace Fenreria.Automation
{
    public interface IAPartition
    {
        void Create(string name = null);
        void Create(int centerX, int centerY, int width, int height, string name = null);
        void Delete(string name = null);
        void Rename(string name, string oldName = null);
    }

}
