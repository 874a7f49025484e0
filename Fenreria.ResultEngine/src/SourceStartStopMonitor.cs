/*
 * Relays the data source's start/stop status to its own subscribers, holding back any non-running
 * status while the processor monitor reports that processing is under way. It finds the start/stop
 * source through the data source trunk and the processor monitor through the result engine, and
 * subscribes to both only while it has at least one callback of its own. A deferred status is
 * released when processing finishes, and subscribers are then told the source is Paused.
 */
using System;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;

namespace Fenreria.ResultEngine
{
	public class SourceStartStopMonitor : ISourceStartStopMonitor
	{
		ISupportGetInterfaceX _resultEngine;
		/// <summary>
		/// True only between a deferred status change and the next ProcessingFinished or
		/// SourceStatusChange call.
		/// </summary>
		bool waitingForProcessing = false;
		ISupportServerChange _sss = null;
		ISupportServerChange _pm = null;
        protected Shared.ServerChangeCollection<ISourceStartStopMonitorChange> _callbacks = new ServerChangeCollection<ISourceStartStopMonitorChange>();
        protected DataSourceStatus _status = DataSourceStatus.Unavailable;
        private SourceStartStopChangeRouter _startStopRouter = new SourceStartStopChangeRouter();
        private ResultProcessingChangeRouter _pmRouter = new ResultProcessingChangeRouter();
		
		public SourceStartStopMonitor(ISupportGetInterfaceX resultEngine)
		{
			_resultEngine = resultEngine;

			// Each lookup below throws InvalidOperationException when the interface is missing or
			// of the wrong type, so a constructed monitor always holds both upstream sources.
			ISupportGetInterfaceX ds = _resultEngine.GetInterfaceX( ResultEngineInterfaces.DATA_SOURCE_TRUNK.ToString() ) as ISupportGetInterfaceX;
			if (ds == null)
				throw new InvalidOperationException("SourceStartStopMonitor was unable to find the data source trunk");

            _sss = ds.GetInterfaceX(Fenreria.Interfaces.DataSource.DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISupportServerChange;
			if (_sss == null)
				throw new InvalidOperationException("SourceStartStopMonitor was unable to get the consumer from the data source trunk");

            _pm = resultEngine.GetInterfaceX( ResultEngineInterfaces.PROCESSOR_MONITOR.ToString() ) as ISupportServerChange;
			if (_pm == null)
				throw new InvalidOperationException("SourceStartStopMoniter was unable to get the processor monitor");

            _startStopRouter.SourceStatusChange += SourceStatusChange;
            _pmRouter.ProcessingFinish += ProcessingFinished;

            // On the first subscriber, register with both upstream sources and seed _status from
            // the source's current Status, replacing the initial Unavailable.
            _callbacks.NotEmpty += delegate(object sender, EventArgs args)
                                       {
                                           if( !_sss.AddCallback(_startStopRouter) )
                                               throw new InvalidOperationException("SourceStartStopMonitor failed to register for start/stop events");
                                           _status = (_sss as ISourceStartStop).Status;

                                           if ( !_pm.AddCallback(_pmRouter) )
                                               throw new InvalidOperationException("SourceStartStopMonitor failed to register for processor monitor events");
                                       };
            // When the last subscriber leaves, both upstream registrations are removed, so no
            // events arrive while nobody listens.
            _callbacks.Empty += delegate(object sender, EventArgs args)
                                    {
                                        _sss.RemoveCallbackSafe(_startStopRouter);
                                        _pm.RemoveCallbackSafe(_pmRouter);
                                    };
        }

        private void ProcessingFinished( object sender )
		{
            // A finish with no deferred status is ignored, so processing runs that follow a
            // Running change publish nothing.
            if( !waitingForProcessing )
                return;

			waitingForProcessing = false;
            _status = DataSourceStatus.Paused;
            _callbacks.CallAll(cb => cb.DataSourceStatusChange(this));
		}

        private void SourceStatusChange( object sender )
        {
            var sss = sender as ISourceStartStop;
            if( sss == null )
                throw new InvalidOperationException("Expecting an ISourceStartStop here");

            // Only non-started statuses can be deferred. A Started status is applied at once and
            // drops a stop that is still waiting, which it supersedes.
            waitingForProcessing = sss.Status != DataSourceStatus.Running && (_pm as IMonitorProcesses).Processing;

            // Example: the source reports Stopped while Processing is true, so nothing is
            // published now and _status keeps its old value until ProcessingFinished publishes
            // Paused.
            if( waitingForProcessing )
				return;

            _status = sss.Status;
            _callbacks.CallAll(cb => cb.DataSourceStatusChange(this));
        }

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as ISourceStartStopMonitorChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as ISourceStartStopMonitorChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Sends the current status straight to this one callback, outside the callback
            // collection; a callback that is not ISourceStartStopMonitorChange throws.
            if (callback as ISourceStartStopMonitorChange == null)
                throw new InvalidOperationException("callback is null or is not ISourceMonitorChange");

            (callback as ISourceStartStopMonitorChange).DataSourceStatusChange(this);
        }

        public DataSourceStatus Status
        {
            get { return _status; }
        }
        #endregion ISupportServerChange Members
	}
}
