using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.Composition;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Fenreria.Tests.UI
{
    public class CompositionGraphTests
    {
        [Fact]
        public void BackgroundRunnersResolveInTheOrderOfTheirSequenceThoseWithoutLast()
        {
            using (var graph = new CompositionGraph())
            {
                graph.Compose(new ICompositionSource[] { new RunnerSource() }, new ConfigurationBuilder().Build());

                var order = graph.GetBackgroundRunners().Select(r => r.GetType().Name).ToList();

                Assert.Equal(new[] { nameof(FirstRunner), nameof(ShellRunner), nameof(PlainRunner) }, order);
            }
        }

        [Fact]
        public void EverySourceComposesBeforeAnySourceConfigures()
        {
            using (var graph = new CompositionGraph())
            {
                var configuring = new ConfiguringSource();
                // The configuring source is listed first, so if each source configured right after
                // composing, it would see no runners yet.
                graph.Compose(new ICompositionSource[] { configuring, new RunnerSource() }, new ConfigurationBuilder().Build());

                // All three runners from the later source must already be registered when
                // Configure runs.
                Assert.Equal(3, configuring.RunnersSeen);
            }
        }

        private sealed class RunnerSource : ICompositionSource
        {
            public void Compose(CompositionGraph graph, IConfiguration configuration)
            {
                // Registered in the reverse of the expected order, so the first test passes only
                // if resolution follows Sequence rather than registration order.
                graph.RegisterBackgroundRunner<PlainRunner>();
                graph.RegisterBackgroundRunner<ShellRunner>();
                graph.RegisterBackgroundRunner<FirstRunner>();
            }

            public void Configure(CompositionGraph graph, IConfiguration configuration)
            {
            }
        }

        private sealed class ConfiguringSource : ICompositionSource
        {
            public int RunnersSeen { get; private set; }

            public void Compose(CompositionGraph graph, IConfiguration configuration)
            {
            }

            public void Configure(CompositionGraph graph, IConfiguration configuration) =>
                RunnersSeen = graph.GetBackgroundRunners().Count;
        }

        /// <summary>
        /// Not ISequenceable, so the first test expects it after every sequenced runner.
        /// </summary>
        private class PlainRunner : IBackgroundRunner
        {
            public Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken) => Task.CompletedTask;

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        private sealed class ShellRunner : PlainRunner, ISequenceable
        {
            /// <summary>
            /// One step past First, so it resolves right after FirstRunner.
            /// </summary>
            public Sequence Sequence => Sequence.First + 1;
        }

        private sealed class FirstRunner : PlainRunner, ISequenceable
        {
            public Sequence Sequence => Sequence.First;
        }
    }
}
