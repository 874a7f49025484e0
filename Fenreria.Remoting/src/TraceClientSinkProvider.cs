/*
 * Inserts a tracing client sink in front of the sink built by the next provider in the chain.
 */
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace Fenreria.Remoting
{
    public class TraceClientSinkProvider : IClientChannelSinkProvider
    {
        public TraceClientSinkProvider(IClientChannelSinkProvider provider)
        {
            Next = provider;
        }

        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
        {
            RemotingTrace.Source.Information(() => "creating client sink for " + url);

            IClientChannelSink chainedSink = null;
            if (Next != null)
            {
                chainedSink = Next.CreateSink(channel, url, remoteChannelData);
                if (chainedSink == null)
                    return null;
            }

            // The chained sink serves as the next channel sink and, if it implements IMessageSink,
            // also as the next message sink. Otherwise NextSink is null.
            return new TraceClientChannelSink(chainedSink, chainedSink as IMessageSink);
        }

        public IClientChannelSinkProvider Next { get; set; }
    }
}
