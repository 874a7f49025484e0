/*
 * Receives data server crash and exit notices, passes each to every additional handler, and
 * swallows handler exceptions so one failure does not block the others or the consumer. When the
 * notice refers to the currently selected data source, it reports a
 * DataServerUnexpectedExitException to the consumer, which then resets. For a crash, the report
 * also requires a raw data source trunk on the source-select-connect.
 */
using System.Collections.Generic;
using EvsaLix;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern;

namespace Fenreria.DataSource
{
    public class DataServerLifetimeNotifier : SingletonRefObject, IDataServerLifetimeNotifier
    {
        private readonly IConsumer _consumer;
        private readonly ISourceSelectConnect _ssc;

        public IReadOnlyList<IDataServerLifetimeNotifier> AdditionalHandlers { get; }

        public DataServerLifetimeNotifier(ISourceSelectConnect ssc,
            IConsumer consumer,
            params IDataServerLifetimeNotifier[] additionalHandlers)
        {
            _ssc = ssc;
            _consumer = consumer;
            AdditionalHandlers = additionalHandlers;
        }

        public void Crashed(DataServerRequest request)
        {
            AdditionalHandlers.ForEach(h =>
            {
                try
                {
                    h.Crashed(request);
                }
                catch
                {
                }
            });

            // With no raw data source trunk there is no live connection to lose, so the consumer
            // is not told.
            if (_ssc.RawDataSourceTrunk != null && IsMatchingDataSource(request))
            {
                _consumer.CoreErrorHandler(
                    new DataServerUnexpectedExitException(
                        "The data source connection was lost"));
            }
        }

        public void Exited(DataServerRequest request)
        {
            AdditionalHandlers.ForEach(h =>
            {
                try
                {
                    h.Exited(request);
                }
                catch
                {
                }
            });

            if (IsMatchingDataSource(request))
            {
                _consumer.CoreErrorHandler(
                    new DataServerUnexpectedExitException(
                        "The data source was closed by another consumer"));
            }
        }

        /// <summary>
        /// An empty DsInfo never matches. Otherwise the string form of the selected DataSourceInfo
        /// must equal it exactly, and a null DataSourceInfo yields null, which does not match.
        /// </summary>
        private bool IsMatchingDataSource(DataServerRequest request)
        {
            return !string.IsNullOrEmpty(request.DsInfo) &&
                   _ssc.DataSourceInfo?.ToString() == request.DsInfo;
        }
    }
}
