/*
 * Declares a contract whose implementers expose one readable and writable boolean switch.
 */
namespace Fenreria.Automation.Interfaces {
    public interface IASmearCorrection {
        bool On {
            get;
            set;
        }

    }
}
