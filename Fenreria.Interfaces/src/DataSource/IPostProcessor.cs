/*
 * Hooked in through IProcessor.PostProcessor; the ref parameter lets an implementation replace the
 * caller's frame.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface IPostProcessor
    {
        void PostProcess(ref IFrame f);
    }
}
