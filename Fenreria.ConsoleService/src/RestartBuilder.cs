namespace Fenreria.ConsoleService
{
    using System;
    using Fenreria.Remoting;
    using Topshelf.Builders;
    using Topshelf.Hosts;
    using Topshelf.Runtime;

    /// <summary>
    /// This class was copied in its entirety from Topshelf.Builders.RestartBuilder (version 4.2.2) but with
    /// the following modifications:
    ///     - Modified the constructor to add a logger parameter
    ///     - Modified the Build() method to use a RestartHost that takes the logger
    ///     - Implemented the GetParentBuilder() since it calls a private method in the Topshelf
    /// </summary>
    public class RestartBuilder : HostBuilder
    {
        readonly HostBuilder _builder;
        private readonly Logger _logger;

        public RestartBuilder(HostBuilder builder, Logger logger)
        {
            // This is non-null only when the incoming builder is an InstallBuilder.
            _builder = GetParentBuilder(builder);
            Settings = builder.Settings;
            Environment = builder.Environment;
            _logger = logger;
        }

        public HostEnvironment Environment { get; }
        public HostSettings Settings { get; }

        public Host Build(ServiceBuilder serviceBuilder)
        {
            // When installing, the install host is built and then run through StartHost, which
            // starts the service. Otherwise a RestartHost with no parent host is returned.
            if (_builder != null)
            {
                return new StartHost(Environment, Settings, _builder.Build(serviceBuilder));
            }

            return new RestartHost(Environment, Settings, _logger);

        }

        /// <summary>
        /// Given an action, call the action if the builder is of type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="callback"></param>
        public void Match<T>(Action<T> callback) where T : class, HostBuilder
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            // Returns quietly when this builder is not a T.
            var target = this as T;
            if (target == null)
                return;
            callback.Invoke(target);
        }

        /// <summary>
        /// For some reason the following method calls a private method in Topshelf.Builders 
        /// so the class was locally replicated to get around. Apparently this still works but
        /// should be monitored for updates on Topshelf to make sure this still works if updated.
        /// </summary>
        /// <param name="builder">The host builder used to generate a given service</param>
        /// <returns>The root builder used to generate a given locally installed service</returns>
        private static HostBuilder GetParentBuilder(HostBuilder builder)
        {
            HostBuilder result = null;

            // Match runs the lambda only for an InstallBuilder, so result stays null for every
            // other builder.
            builder.Match<InstallBuilder>(x => result = builder);
            return result;
        }
    }
}
