using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// The data source's capture rate (CAPTURE_RATE): counts the frames captured and reports the count
    /// each second to its ICaptureRateChange callbacks.
    /// </summary>
    public interface ICaptureRate : ISupportServerChange, IUniqueKey
    {
    }
}
