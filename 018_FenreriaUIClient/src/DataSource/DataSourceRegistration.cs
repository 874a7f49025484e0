using System;
using EvsaLix.Composition;
using SimpleInjector;

namespace Fenreria.UI.Client.DataSource
{
    public static class DataSourceRegistration
    {
        /// <summary>
        /// A service of the connected data source: made again on each request, so that it follows the source
        /// selected (a source's screens ask for it when that source is connected).
        /// </summary>
        public static CompositionGraph RegisterDataSource<T>(this CompositionGraph graph, Func<T> instanceCreator) where T : class =>
            graph.Register(instanceCreator, Lifestyle.Transient);
    }
}
