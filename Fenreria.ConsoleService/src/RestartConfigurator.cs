namespace Fenreria.ConsoleService
{
    using System.Collections.Generic;
    using Fenreria.Remoting;
    using Topshelf.Configurators;
    using Topshelf.HostConfigurators;

    /// <summary>
    /// Topshelf only provided a RestartConfigurator internal class so for this project
    /// it has been copied in its entirety so that it can be modified to accept a logger
    /// instance.
    /// 
    /// This code, for the most part, was copied from Topshelf version 4.2.2
    /// </summary>
    public class RestartConfigurator : HostBuilderConfigurator
    {
        private readonly Logger _logger;

        public RestartConfigurator(Logger logger)
        {
            _logger = logger;
        }

        public IEnumerable<ValidateResult> Validate()
        {
            // There are no checks, so validation always passes.
            yield break;
        }

        public Topshelf.Builders.HostBuilder Configure(Topshelf.Builders.HostBuilder builder)
        {
            // Wraps whatever builder Topshelf has built so far and passes the logger along.
            return new RestartBuilder(builder, _logger);
        }
    }
}
