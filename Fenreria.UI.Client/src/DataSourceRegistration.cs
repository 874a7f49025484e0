using System;
using EvsaLix.Composition;
using SimpleInjector;

namespace Fenreria.UI.Client
{
    /// <summary>
    /// The lifestyle of a service of the connected data source: one instance while the same source is connected, a
    /// new one (the old disposed) once another is.
    /// </summary>
    public static class DataSourceLifestyle
    {
        /// <summary>
        /// The connected source, as the program's data source controller gives it.
        /// </summary>
        public static Func<object> CurrentSource { get; set; } = () => null;

        public static readonly Lifestyle Current = Lifestyle.CreateCustom("Data source", instanceCreator =>
        {
            var gate = new object();
            object instance = null;
            object source = null;
            return () =>
            {
                lock (gate)
                {
                    var now = CurrentSource();
                    if (instance == null || !Equals(now, source))
                    {
                        (instance as IDisposable)?.Dispose();
                        instance = instanceCreator();
                        source = now;
                    }

                    return instance;
                }
            };
        });
    }

    public static class DataSourceRegistration
    {
        /// <summary>
        /// A service of the connected data source (DataSourceLifestyle.Current).
        /// </summary>
        public static CompositionGraph RegisterDataSource<T>(this CompositionGraph graph, Func<T> instanceCreator) where T : class =>
            graph.Register(instanceCreator, DataSourceLifestyle.Current);

        public static CompositionGraph RegisterDataSource<T>(this CompositionGraph graph) where T : class =>
            graph.Register<T>(DataSourceLifestyle.Current);
    }
}
