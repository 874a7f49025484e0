using System;
using System.Collections.Generic;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Xunit;

namespace Fenreria.Tests.Shared
{
    public class RouterTests
    {
        [Fact]
        public void DataSourceChangeRouter_PassesTheServicesChangesToItsSubscribers_UntilTheyLetGo()
        {
            var service = new SourceSelection();
            var router = new DataSourceChangeRouter();
            var selected = new List<IDSInfo>();
            var selecting = 0;

            using (router.ObserveSelected().Subscribe(selected.Add))
            using (router.ObserveSelecting().Subscribe(_ => selecting++))
            {
                Assert.True(service.AddCallback(router));
                service.SelectDataSource(KnownDataSources.BeamMaker);
                service.EventRefresh(router);
            }
            service.SelectDataSource(KnownDataSources.FileConsole);

            Assert.Equal(new[] { KnownDataSources.BeamMaker, KnownDataSources.BeamMaker }, selected);
            Assert.Equal(1, selecting);
        }
    }
}
