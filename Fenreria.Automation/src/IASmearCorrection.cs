/*
 * Exposes one boolean that implementers must let callers both read and change.
 */
namespace Fenreria.Automation
{
	public interface IASmearCorrection
	{
    bool On { get; set; }
	}
}
