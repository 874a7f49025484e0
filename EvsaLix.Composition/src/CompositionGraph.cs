using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using SimpleInjector;

namespace EvsaLix.Composition
{
    /// <summary>
    /// The services of a program, which its parts (composition sources) register and which are resolved with their
    /// dependencies on first use. It stands on a SimpleInjector container; a service may be registered again, the later
    /// registration replacing the earlier one, as a program overrides what a part gave.
    /// </summary>
    public class CompositionGraph : IDisposable
    {
        public CompositionGraph()
        {
            Container = new Container();
            Container.Options.AllowOverridingRegistrations = true;
            Container.Options.ResolveUnregisteredConcreteTypes = true;
            Container.Options.EnableAutoVerification = false;
        }

        /// <summary>
        /// The container beneath, for registrations that the graph's own members do not cover.
        /// </summary>
        public Container Container { get; }

        public CompositionGraph RegisterSingleton<TService>() where TService : class
        {
            Container.RegisterSingleton<TService>();
            return this;
        }

        public CompositionGraph RegisterSingleton<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            Container.RegisterSingleton<TService, TImplementation>();
            return this;
        }

        /// <summary>
        /// The factory runs on the first resolve; its instance is kept from then on.
        /// </summary>
        public CompositionGraph RegisterSingleton<TService>(Func<TService> instanceCreator) where TService : class
        {
            Container.RegisterSingleton(instanceCreator);
            return this;
        }

        public CompositionGraph Register<TService>(Func<TService> instanceCreator, Lifestyle lifestyle) where TService : class
        {
            Container.Register(instanceCreator, lifestyle);
            return this;
        }

        public CompositionGraph Register<TService, TImplementation>(Lifestyle lifestyle)
            where TService : class
            where TImplementation : class, TService
        {
            Container.Register<TService, TImplementation>(lifestyle);
            return this;
        }

        public CompositionGraph Register<TService>(Lifestyle lifestyle) where TService : class
        {
            Container.Register<TService>(lifestyle);
            return this;
        }

        /// <summary>
        /// Wraps each resolved service in the decorator, which takes the inner service in its constructor.
        /// </summary>
        public CompositionGraph RegisterDecorator(Type serviceType, Type decoratorType, Lifestyle lifestyle)
        {
            Container.RegisterDecorator(serviceType, decoratorType, lifestyle);
            return this;
        }

        /// <summary>
        /// Composes another source into this graph at once (its Compose, then its Configure).
        /// </summary>
        public CompositionGraph RegisterCompositionSource<TSource>(IConfiguration configuration)
            where TSource : ICompositionSource, new()
        {
            Compose(new ICompositionSource[] { new TSource() }, configuration);
            return this;
        }

        /// <summary>
        /// Adds a runner that the host starts once the graph is composed (see GetBackgroundRunners).
        /// </summary>
        public CompositionGraph RegisterBackgroundRunner<TRunner>() where TRunner : class, IBackgroundRunner
        {
            Container.Collection.Append<IBackgroundRunner, TRunner>(Lifestyle.Singleton);
            return this;
        }

        public TService GetInstance<TService>() where TService : class => Container.GetInstance<TService>();

        public object GetInstance(Type serviceType) => Container.GetInstance(serviceType);

        /// <summary>
        /// The registered runners in the order of their Sequence, those that have none last, each place in the order
        /// of registering.
        /// </summary>
        public IReadOnlyList<IBackgroundRunner> GetBackgroundRunners()
        {
            var registered = Container.GetRegistration(typeof(IEnumerable<IBackgroundRunner>)) != null
                ? Container.GetAllInstances<IBackgroundRunner>()
                : Enumerable.Empty<IBackgroundRunner>();
            return registered
                .Select((runner, index) => (runner, index))
                .OrderBy(r => r.runner is ISequenceable s ? s.Sequence : Sequence.Last + 1)
                .ThenBy(r => r.index)
                .Select(r => r.runner)
                .ToList();
        }

        /// <summary>
        /// Every source composes its services first, then every source configures them, so a source's Configure sees
        /// what all the others composed.
        /// </summary>
        public void Compose(IEnumerable<ICompositionSource> sources, IConfiguration configuration)
        {
            var list = sources.ToList();
            foreach (var source in list)
            {
                source.Compose(this, configuration);
            }

            foreach (var source in list)
            {
                source.Configure(this, configuration);
            }
        }

        /// <summary>
        /// Disposes the services that the graph made, those that dispose asynchronously (the shell's loaders) too.
        /// </summary>
        public void Dispose() => Container.DisposeContainerAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// A part of a program that registers its services in the composition graph.
    /// </summary>
    public interface ICompositionSource
    {
        void Compose(CompositionGraph graph, IConfiguration configuration);

        void Configure(CompositionGraph graph, IConfiguration configuration);
    }
}
