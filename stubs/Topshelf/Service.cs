// Stand-in for Topshelf's service contracts (Topshelf is not served): the service control, the
// host control handed to it, the per-service configurator and the host's exit codes, as 085 uses them.
using System;
using Topshelf.Builders;
using Topshelf.Runtime;

namespace Topshelf
{
    public interface ServiceControl
    {
        bool Start(HostControl hostControl);

        bool Stop(HostControl hostControl);
    }

    /// <summary> The host a running service belongs to. </summary>
    public interface HostControl
    {
    }

    public enum TopshelfExitCode
    {
        Ok = 0,
        ServiceNotInstalled = 1,
        StartServiceFailed = 2,
        StopServiceFailed = 3,
        SudoRequired = 4,
        InvalidArgument = 5,
        NotRunningOnWindows = 6,
    }

    /// <summary> How one service of type T is made, started and stopped. </summary>
    public sealed class ServiceConfigurator<T> : ServiceBuilder where T : class
    {
        private Func<HostSettings, T> _factory;
        private Func<T, HostControl, bool> _start;
        private Func<T, HostControl, bool> _stop;
        private T _service;

        public void ConstructUsing(Func<HostSettings, T> factory) => _factory = factory;

        public void WhenStarted(Func<T, HostControl, bool> start) => _start = start;

        public void WhenStopped(Func<T, HostControl, bool> stop) => _stop = stop;

        internal override bool Start(HostSettings settings, HostControl hostControl)
        {
            _service = _factory(settings);
            return _start(_service, hostControl);
        }

        internal override bool Stop(HostControl hostControl) => _service == null || _stop(_service, hostControl);
    }
}
