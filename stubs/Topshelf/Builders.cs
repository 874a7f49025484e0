// Stand-in for Topshelf's host builders (Topshelf is not served): the builder contract that 085's
// RestartBuilder implements and wraps, the console run builder, and the builders for the Windows
// service manager's commands.
using System;
using Topshelf.Hosts;
using Topshelf.Runtime;

namespace Topshelf.Builders
{
    public interface HostBuilder
    {
        HostEnvironment Environment { get; }

        HostSettings Settings { get; }

        Host Build(ServiceBuilder serviceBuilder);

        /// <summary> Calls back when this builder is a T. </summary>
        void Match<T>(Action<T> callback) where T : class, HostBuilder;
    }

    /// <summary> Makes, starts and stops the configured service. </summary>
    public abstract class ServiceBuilder
    {
        internal abstract bool Start(HostSettings settings, HostControl hostControl);

        internal abstract bool Stop(HostControl hostControl);
    }

    public abstract class HostBuilderBase : HostBuilder
    {
        protected HostBuilderBase(HostEnvironment environment, HostSettings settings)
        {
            Environment = environment;
            Settings = settings;
        }

        public HostEnvironment Environment { get; }

        public HostSettings Settings { get; }

        public abstract Host Build(ServiceBuilder serviceBuilder);

        public void Match<T>(Action<T> callback) where T : class, HostBuilder
        {
            if (this is T target)
            {
                callback(target);
            }
        }
    }

    /// <summary> Runs the service in this console. </summary>
    public sealed class RunBuilder : HostBuilderBase
    {
        private readonly Action<Exception> _onException;

        public RunBuilder(HostEnvironment environment, HostSettings settings, Action<Exception> onException)
            : base(environment, settings)
        {
            _onException = onException;
        }

        public override Host Build(ServiceBuilder serviceBuilder) => new ConsoleRunHost(Settings, serviceBuilder, _onException);
    }

    /// <summary> One of the Windows service manager's commands: install, uninstall, start or stop. </summary>
    public class ServiceManagerBuilder : HostBuilderBase
    {
        private readonly string _command;

        public ServiceManagerBuilder(HostEnvironment environment, HostSettings settings, string command)
            : base(environment, settings)
        {
            _command = command;
        }

        public override Host Build(ServiceBuilder serviceBuilder) => new ServiceManagerHost(Settings, _command);
    }

    public sealed class InstallBuilder : ServiceManagerBuilder
    {
        public InstallBuilder(HostEnvironment environment, HostSettings settings)
            : base(environment, settings, "install")
        {
        }
    }
}
