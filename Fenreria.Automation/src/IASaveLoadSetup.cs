/*
 * Contract for saving a setup to a file and loading it back, reporting an ASaveLoadStatus.
 */
namespace Fenreria.Automation
{
    public interface IASaveLoadSetup
    {
        ASaveLoadStatus SaveSetup(string fileName);
        ASaveLoadStatus LoadSetup(string fileName);
    }

}
