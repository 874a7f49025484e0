/*
 * Server-side remoting sink that stamps incoming request headers with its sink id and UTC receive
 * time, then logs the request and forwards it to the next sink. The completion time is written
 * once the next sink finishes: on the response headers for a completed call, on the request
 * headers for a one-way call, or later in AsyncProcessResponse for an asynchronous one. The sink
 * pushes itself onto the sink stack so it can see asynchronous responses.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace Fenreria.Remoting
{
    public class TraceServerChannelSink : IServerChannelSink
    {
        public const string SERVER_SINK_ID_KEY = "ServerSinkId";
        public const string SERVER_RECEIVE_TIME_KEY = "ServerReceiveTime";
        public const string SERVER_COMPLETION_TIME_KEY = "ServerCompletionTime";
        /// <summary>
        /// Shared by all server sinks, so each instance gets a distinct id starting at 1.
        /// </summary>
        private static long _nextId;
        private readonly long _id;

        public TraceServerChannelSink(IServerChannelSink sink)
        {
            NextChannelSink = sink;
            _id = Interlocked.Increment(ref _nextId);
        }

        public IDictionary Properties { get; }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack stack, IMessage requestMessage,
            ITransportHeaders requestHeaders,
            Stream requestStream, out IMessage responseMessage, out ITransportHeaders responseHeaders,
            out Stream responseStream)
        {
            if (requestHeaders != null)
            {
                requestHeaders[SERVER_SINK_ID_KEY] = _id;
                requestHeaders[SERVER_RECEIVE_TIME_KEY] = DateTime.UtcNow.ToString("O");
            }

            RemotingTrace.Source.Information(() =>
                $"request{Environment.NewLine}" + RemotingTrace.GetMessageTrace(requestMessage, requestHeaders));

            // Pushing puts this sink on the response path while the next sink runs. It is popped
            // once the call returns, or stored when the result is Async.
            stack.Push(this, null);

            var result = NextChannelSink.ProcessMessage(stack, requestMessage, requestHeaders, requestStream,
                out responseMessage,
                out responseHeaders, out responseStream);

            // Store keeps this sink on the stack so that AsyncProcessResponse is called when the
            // deferred reply arrives. Pop removes it when the result is already final.
            if (result == ServerProcessing.Async)
            {
                stack.Store(this, null);
            }
            else
            {
                stack.Pop(this);
            }

            switch (result)
            {
                // The completion time goes on the response headers so that it travels back with
                // the reply.
                case ServerProcessing.Complete:
                    if (responseHeaders != null)
                    {
                        responseHeaders[SERVER_COMPLETION_TIME_KEY] = DateTime.UtcNow.ToString("O");
                    }

                    // Out parameters are copied to locals because C# lambdas cannot capture them.
                    var messageCopy = responseMessage;
                    var headersCopy = responseHeaders;
                    RemotingTrace.Source.Information(() =>
                        "response" + Environment.NewLine + RemotingTrace.GetMessageTrace(messageCopy, headersCopy));
                    break;
                // A one-way call has no response headers, so the completion time is written to the
                // request headers and shows up only in the trace.
                case ServerProcessing.OneWay:
                    if (requestHeaders != null)
                    {
                        requestHeaders[SERVER_COMPLETION_TIME_KEY] = DateTime.UtcNow.ToString("O");
                    }

                    RemotingTrace.Source.Information(() => "one way" + Environment.NewLine +
                                                           RemotingTrace.GetMessageTrace(requestMessage,
                                                               requestHeaders));
                    break;
                // No completion time is written here, because AsyncProcessResponse sets it when
                // the reply arrives.
                case ServerProcessing.Async:
                    RemotingTrace.Source.Information(() => "async" + Environment.NewLine +
                                                           RemotingTrace.GetMessageTrace(requestMessage,
                                                               requestHeaders));
                    break;
            }

            return result;
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage message,
            ITransportHeaders headers,
            Stream stream)
        {
            if (headers != null)
            {
                // Completion time is set before the response is passed up the sink stack.
                headers[SERVER_COMPLETION_TIME_KEY] = DateTime.UtcNow.ToString("O");
            }

            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(message, headers) ?? "");

            sinkStack.AsyncProcessResponse(message, headers, stream);
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage message,
            ITransportHeaders headers)
        {
            // Only logs before delegating to the sink stack for the stream.
            RemotingTrace.Source.Information(
                () => RemotingTrace.GetMessageTrace(message, headers) ?? "");

            return sinkStack.GetResponseStream(message, headers);
        }

        public IServerChannelSink NextChannelSink { get; }
    }
}
