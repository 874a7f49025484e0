/*
 * Three of these notifications carry the new value itself instead of the sender, and ResetFired
 * carries nothing.
 */
namespace Fenreria.Interfaces.Charts
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;
    
    public interface IChartsMasterChange: IServerChange, IUniqueKey
    {
        void EnableSampleSizeChanged( bool enableSampleSize );
        void ResetFired();
        void ResetOnStartChanged( bool resetOnStart );
        void SampleSizeChanged( int sampleSize );
    }
}
