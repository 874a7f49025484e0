/*
 * Adds tracing to .NET Remoting channels: client and server channel sinks wrap the next sink in a
 * chain, write identifying headers and UTC timestamps (round-trip "O" format) into the transport
 * headers, and pass a delegate that builds the trace text to RemotingTrace.Source around each call
 * before delegating. The two providers put these wrappers in place as the remoting runtime builds
 * each sink chain. Static counters advanced with Interlocked give every sink instance its own id
 * and every client request a sequence number shared by all client sinks.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace Fenreria.Remoting {
    public class TraceClientChannelSink : IClientChannelSink, IMessageSink {
        /// <summary>
        /// Shared by all client sinks; Interlocked.Increment returns the new value, so the first
        /// sink gets id 1. Server sinks count separately, so a client and a server sink can both
        /// have id 1.
        /// </summary>
        private static long _nextId;
        /// <summary>
        /// One counter for every client sink, so request ids rise across all client sink instances
        /// rather than per sink.
        /// </summary>
        private static long _requestId;
        private readonly long _id;

        /// <summary>
        /// The provider passes the same next sink twice, once as a channel sink and once cast to
        /// IMessageSink.
        /// </summary>
        public TraceClientChannelSink(IClientChannelSink channelSink, IMessageSink messageSink) {
            NextChannelSink = channelSink;
            NextSink = messageSink;
            _id = Interlocked.Increment(ref _nextId);
        }

        public IDictionary Properties { get; }

        public void ProcessMessage(
            IMessage message, ITransportHeaders requestHeaders, Stream requestStream,
            out ITransportHeaders responseHeaders, out Stream responseStream) {
            // Headers are stamped only when present; the request is still traced and forwarded
            // without them.
            if (requestHeaders != null) {
                requestHeaders[CLIENT_SINK_ID_KEY] = _id;
                requestHeaders[REQUEST_ID_KEY] = GetRequestId();
                requestHeaders[CLIENT_TIME_KEY] = DateTime.UtcNow.ToString("O");
            }

            RemotingTrace.Source.Information(
                () => "request" + Environment.NewLine + RemotingTrace.GetMessageTrace(message, requestHeaders));

            NextChannelSink.ProcessMessage(
                message, requestHeaders, requestStream, out responseHeaders, out responseStream);

            // C# lambdas cannot capture out parameters, so the reply headers are copied into a
            // local before the trace delegate is built.
            var responseHeadersCopy = responseHeaders;
            RemotingTrace.Source.Information(
                () => "reply" + Environment.NewLine + RemotingTrace.GetMessageTrace(null, responseHeadersCopy));
        }

        public void AsyncProcessRequest(
            IClientChannelSinkStack sinkStack, IMessage message, ITransportHeaders headers, Stream stream) {
            if (headers != null) {
                headers[CLIENT_SINK_ID_KEY] = _id;
                headers[REQUEST_ID_KEY] = GetRequestId();
                headers[CLIENT_TIME_KEY] = DateTime.UtcNow.ToString("O");
            }

            // The request is traced only after forwarding, so the trace includes the headers
            // stamped above.
            NextChannelSink.AsyncProcessRequest(sinkStack, message, headers, stream);

            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(message, headers) ?? "");
        }

        /// <summary>
        /// Forwards the reply first, then traces its headers; no message is available here, so null
        /// is passed.
        /// </summary>
        public void AsyncProcessResponse(
            IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream) {
            NextChannelSink.AsyncProcessResponse(sinkStack, state, headers, stream);

            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(null, headers) ?? "");
        }

        public Stream GetRequestStream(IMessage message, ITransportHeaders headers) {
            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(null, headers) ?? "");
            return NextChannelSink.GetRequestStream(message, headers);
        }

        public IClientChannelSink NextChannelSink { get; }

        /// <summary>
        /// Calls on the IMessageSink path carry no transport headers, so only the message is
        /// traced.
        /// </summary>
        public IMessage SyncProcessMessage(IMessage message) {
            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(message, null) ?? "");
            return NextSink.SyncProcessMessage(message);
        }

        public IMessageCtrl AsyncProcessMessage(IMessage message, IMessageSink replySink) {
            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(message, null) ?? "");
            return NextSink.AsyncProcessMessage(message, replySink);
        }

        public IMessageSink NextSink { get; }

        public const string CLIENT_SINK_ID_KEY = "ClientSinkId";
        public const string REQUEST_ID_KEY = "RequestId";
        public const string CLIENT_TIME_KEY = "ClientTime";
        /// <summary>
        /// Every call takes the next value from the shared counter: the first request through any
        /// client sink gets 1, the next 2, whichever sink sends it.
        /// </summary>
        static long GetRequestId() { return Interlocked.Increment(ref _requestId); }
    }

    public class TraceClientSinkProvider : IClientChannelSinkProvider {
        public TraceClientSinkProvider(IClientChannelSinkProvider provider) { Next = provider; }

        /// <summary>
        /// If Next is set but returns null, no wrapper is made and null is returned. If Next is not
        /// set, the wrapper is built around null next sinks.
        /// </summary>
        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData) {
            RemotingTrace.Source.Information(() => "creating client sink for " + url);
            IClientChannelSink sink = null;
            if (Next != null) {
                sink = Next.CreateSink(channel, url, remoteChannelData);
                if (sink == null) return null;
            }

            // The message-sink half is null when the next channel sink does not implement
            // IMessageSink.
            return new TraceClientChannelSink(sink, sink as IMessageSink);
        }

        public IClientChannelSinkProvider Next { get; set; }
    }

    public class TraceServerChannelSink : IServerChannelSink {
        private static long _nextId;
        private readonly long _id;

        /// <summary>
        /// Ids come from this class's own static counter, apart from the client sinks' counter.
        /// </summary>
        public TraceServerChannelSink(IServerChannelSink sink) {
            NextChannelSink = sink;
            _id = Interlocked.Increment(ref _nextId);
        }

        public IDictionary Properties { get; }

        public ServerProcessing ProcessMessage(
            IServerChannelSinkStack stack, IMessage requestMessage, ITransportHeaders requestHeaders, Stream requestStream,
            out IMessage responseMessage, out ITransportHeaders responseHeaders, out Stream responseStream) {
            // Receive time is stamped before the next sink runs, so it marks arrival at this point
            // in the server chain.
            if (requestHeaders != null) {
                requestHeaders[SERVER_SINK_ID_KEY] = _id;
                requestHeaders[SERVER_RECEIVE_TIME_KEY] = DateTime.UtcNow.ToString("O");
            }

            RemotingTrace.Source.Information(
                () => "request" + Environment.NewLine + RemotingTrace.GetMessageTrace(requestMessage, requestHeaders)
            );

            // Pushing this sink with null state puts it on the stack while the next sink runs;
            // popping it after the call returns takes it off again before the result is inspected.
            stack.Push(this, null);
            var processing = NextChannelSink.ProcessMessage(
                stack, requestMessage, requestHeaders, requestStream,
                out responseMessage, out responseHeaders, out responseStream);
            stack.Pop(this);

            // Complete stamps completion time on the response headers. OneWay has no response, so
            // the time goes on the request headers. Async stamps nothing here; completion is
            // stamped later in AsyncProcessResponse.
            switch (processing) {
                case ServerProcessing.Complete:
                    if (responseHeaders != null) responseHeaders[SERVER_COMPLETION_TIME_KEY] = DateTime.UtcNow.ToString("O");
                    // Copies of the out values, since the trace lambda cannot capture out
                    // parameters.
                    var messageCopy = responseMessage;
                    var headersCopy = responseHeaders;
                    RemotingTrace.Source.Information(
                        () => "response" + Environment.NewLine + RemotingTrace.GetMessageTrace(messageCopy, headersCopy)
                    );
                    break;
                case ServerProcessing.OneWay:
                    if (requestHeaders != null) requestHeaders[SERVER_COMPLETION_TIME_KEY] = DateTime.UtcNow.ToString("O");
                    RemotingTrace.Source.Information(
                        () => "one way" + Environment.NewLine + RemotingTrace.GetMessageTrace(requestMessage, requestHeaders)
                    );
                    break;
                case ServerProcessing.Async:
                    RemotingTrace.Source.Information(
                        () => "async" + Environment.NewLine + RemotingTrace.GetMessageTrace(requestMessage, requestHeaders)
                    );
                    break;
            }

            return processing;
        }

        public void AsyncProcessResponse(
            IServerResponseChannelSinkStack sinkStack, object state, IMessage message, ITransportHeaders headers, Stream stream) {
            NextChannelSink.AsyncProcessResponse(sinkStack, state, message, headers, stream);
            // Completion time is stamped after the next sink has handled the response, then the
            // message and headers are traced.
            if (headers != null) headers[SERVER_COMPLETION_TIME_KEY] = DateTime.UtcNow.ToString("O");

            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(message, headers) ?? "");
        }

        public Stream GetResponseStream(
            IServerResponseChannelSinkStack sinkStack, object state, IMessage message, ITransportHeaders headers) {
            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(message, headers) ?? "");
            return NextChannelSink.GetResponseStream(sinkStack, state, message, headers);
        }

        public IServerChannelSink NextChannelSink { get; }

        public const string SERVER_SINK_ID_KEY = "ServerSinkId";
        public const string SERVER_RECEIVE_TIME_KEY = "ServerReceiveTime";
        public const string SERVER_COMPLETION_TIME_KEY = "ServerCompletionTime";
    }

    public class TraceServerSinkProvider : IServerChannelSinkProvider {
        public TraceServerSinkProvider(IServerChannelSinkProvider provider) { Next = provider; }

        /// <summary>
        /// This provider adds no channel data of its own and only forwards to Next when one exists.
        /// </summary>
        public void GetChannelData(IChannelDataStore channelData) { Next?.GetChannelData(channelData); }

        public IServerChannelSink CreateSink(IChannelReceiver channel) {
            RemotingTrace.Source.Information(()=>"creating server sink for " + channel.ChannelName);
            IServerChannelSink sink = null;
            if (Next != null) {
                sink = Next.CreateSink(channel);
            }

            // Only a real sink is wrapped, so when Next is missing or returns null the chain stays
            // null and no trace sink is inserted.
            if (sink != null) sink = new TraceServerChannelSink(sink);
            return sink;
        }

        public IServerChannelSinkProvider Next { get; set; }
    }
}
