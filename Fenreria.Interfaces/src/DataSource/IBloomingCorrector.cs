/*
 * A post-processor that takes point-spread seed values with a wavelength, then corrects frames.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface IBloomingCorrector : IPostProcessor
    {
        void SetPointSpread(ushort[] seedValues, int waveLength);
        void Correct(IFrame imageFrame);
    }
}
