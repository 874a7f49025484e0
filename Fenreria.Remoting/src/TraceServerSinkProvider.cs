/*
 * Adds a tracing server sink in front of the sink built by the next provider, and passes channel
 * data through unchanged.
 */
using System.Runtime.Remoting.Channels;

namespace Fenreria.Remoting
{
    public class TraceServerSinkProvider : IServerChannelSinkProvider
    {
        public TraceServerSinkProvider(IServerChannelSinkProvider provider)
        {
            Next = provider;
        }

        public void GetChannelData(IChannelDataStore channelData)
        {
            Next?.GetChannelData(channelData);
        }

        /// <summary>
        /// Returns null when there is no next provider or when it yields no sink. Otherwise it
        /// returns a TraceServerChannelSink that wraps that sink.
        /// </summary>
        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            RemotingTrace.Source.Information(() => "creating server sink for " + channel.ChannelName);

            IServerChannelSink chainedSink = null;
            if (Next != null)
            {
                chainedSink = Next.CreateSink(channel);
            }

            IServerChannelSink sink = null;
            if (chainedSink != null)
            {
                sink = new TraceServerChannelSink(chainedSink);
            }

            return sink;
        }

        public IServerChannelSinkProvider Next { get; set; }
    }
}
