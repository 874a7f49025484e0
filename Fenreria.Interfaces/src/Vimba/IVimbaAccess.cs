/*
 * Declares seven readable and writable flags for groups of Vimba camera controls;
 * IVimbaAccessChange has one callback for each, named after the flag with Changed appended.
 */
namespace Fenreria.Interfaces.Vimba
{
    public interface IVimbaAccess
    {
        bool FrameFormatOn
        {
            get;
            set;
        }

        bool FrameRateOn
        {
            get;
            set;
        }

        bool EGBOn
        {
            get;
            set;
        }

        bool TriggerOn
        {
            get;
            set;
        }

        bool CaptureOn
        {                        
            get;
            set;
        }

        bool VimbaCamInfoOn
        {
            get;
            set;
        }
        bool VimbaFWInfoOn
        {
            get;
            set;
        }
    }
}
