// Stand-in for Topshelf's configurator contracts (Topshelf is not served): what 085's
// RestartConfigurator implements to wrap the host builder, and the validation results it yields.
using System.Collections.Generic;
using Topshelf.Builders;

namespace Topshelf.Configurators
{
    public sealed class ValidateResult
    {
        public ValidateResult(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}

namespace Topshelf.HostConfigurators
{
    using Topshelf.Configurators;

    public interface HostBuilderConfigurator
    {
        /// <summary> Problems with this configurator's settings; none when the host may be built. </summary>
        IEnumerable<ValidateResult> Validate();

        HostBuilder Configure(HostBuilder builder);
    }
}
