/*
 * Client-side remoting sink that stamps each outgoing request's transport headers with its own
 * sink id, a process-wide request id and the UTC send time in round-trip "O" format. It logs
 * requests and replies through RemotingTrace and hands every call unchanged to the next channel
 * sink or message sink. Both ids come from static counters advanced with Interlocked.Increment, so
 * they stay distinct across threads and instances. The message-sink entry points only log and
 * forward.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace Fenreria.Remoting
{
    public class TraceClientChannelSink : IClientChannelSink, IMessageSink
    {
        /// <summary>
        /// These header keys are written on every stamped request. The server sink uses different
        /// key names, so neither overwrites the other.
        /// </summary>
        public const string CLIENT_SINK_ID_KEY = "ClientSinkId";
        public const string REQUEST_ID_KEY = "RequestId";
        public const string CLIENT_TIME_KEY = "ClientTime";
        /// <summary>
        /// Shared by all client sinks: the first one constructed gets id 1, the next 2, and so on.
        /// </summary>
        private static long _nextId;
        private static long _requestId;
        private readonly long _id;

        public TraceClientChannelSink(IClientChannelSink channelSink, IMessageSink messageSink)
        {
            NextChannelSink = channelSink;
            NextSink = messageSink;
            _id = Interlocked.Increment(ref _nextId);
        }

        public IDictionary Properties { get; }

        /// <summary>
        /// Headers are stamped only when they are non-null, and a request id is consumed only in
        /// that case.
        /// </summary>
        public void ProcessMessage(IMessage message, ITransportHeaders requestHeaders, Stream requestStream,
            out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            if (requestHeaders != null)
            {
                requestHeaders[CLIENT_SINK_ID_KEY] = _id;
                requestHeaders[REQUEST_ID_KEY] = GetRequestId();
                requestHeaders[CLIENT_TIME_KEY] = DateTime.UtcNow.ToString("O");
            }

            RemotingTrace.Source.Information(
                () => $"request{Environment.NewLine}" + RemotingTrace.GetMessageTrace(message, requestHeaders));

            NextChannelSink.ProcessMessage(message, requestHeaders, requestStream, out responseHeaders,
                out responseStream);

            // grab a reference to the response headers
            var responseHeadersCopy = responseHeaders;
            // The out parameter is copied into a local because C# lambdas cannot capture out
            // parameters. The reply trace passes a null message since only headers come back here.
            RemotingTrace.Source.Information(
                () => $"reply{Environment.NewLine}" + RemotingTrace.GetMessageTrace(null, responseHeadersCopy));
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage message, ITransportHeaders headers,
            Stream stream)
        {
            if (headers != null)
            {
                headers[CLIENT_SINK_ID_KEY] = _id;
                headers[REQUEST_ID_KEY] = GetRequestId();
                headers[CLIENT_TIME_KEY] = DateTime.UtcNow.ToString("O");
            }

            // The headers are stamped before forwarding. The trace is written after the call is
            // handed on, with "" when no trace text is produced.
            NextChannelSink.AsyncProcessRequest(sinkStack, message, headers, stream);

            RemotingTrace.Source.Information(() => RemotingTrace.GetMessageTrace(message, headers) ?? "");
        }

        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state,
            ITransportHeaders headers,
            Stream stream)
        {
            // The response is passed up the sink stack first and logged afterwards.
            sinkStack.AsyncProcessResponse(headers, stream);

            RemotingTrace.Source.Information(() => RemotingTrace.GetMessageTrace(null, headers) ?? "");
        }

        /// <summary>
        /// Only logs, then returns the next sink's stream.
        /// </summary>
        public Stream GetRequestStream(IMessage message, ITransportHeaders headers)
        {
            RemotingTrace.Source.Information(() => RemotingTrace.GetMessageTrace(null, headers) ?? "");

            return NextChannelSink.GetRequestStream(message, headers);
        }

        public IClientChannelSink NextChannelSink { get; }

        /// <summary>
        /// This message-sink path never stamps headers, because no transport headers exist at this
        /// point.
        /// </summary>
        public IMessage SyncProcessMessage(IMessage message)
        {
            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(message, null) ?? "");

            return NextSink.SyncProcessMessage(message);
        }

        public IMessageCtrl AsyncProcessMessage(IMessage message, IMessageSink replySink)
        {
            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(message, null) ?? "");

            return NextSink.AsyncProcessMessage(message, replySink);
        }

        public IMessageSink NextSink { get; }

        /// <summary>
        /// Each call returns a new value, so concurrent requests never share an id. The first call
        /// returns 1.
        /// </summary>
        private static long GetRequestId()
        {
            return Interlocked.Increment(ref _requestId);
        }
    }
}
