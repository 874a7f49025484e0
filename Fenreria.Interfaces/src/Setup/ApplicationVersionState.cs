/*
 * Names the two application version states, VERSION_NUMBER at 0 and SETUP_APPLICATION_TYPE at 1.
 */
namespace Fenreria.Interfaces.Setup
{
    public enum ApplicationVersionState
    {
        VERSION_NUMBER,
        SETUP_APPLICATION_TYPE
    }
}
