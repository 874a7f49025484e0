/*
 * Exposes a settable SetupType and a LoadGUIElements call; IBeamGage inherits this contract.
 */
using Fenreria.Interfaces.Setup;

namespace Fenreria.Interfaces.Applications
{
    public interface IMVCManager
    {
        SetupType SetupType { get; set; }
        void LoadGUIElements();
    }
}
