using System;
using System.Collections.Generic;
using System.Linq;
using BG.DataSourceManager;
using EvsaLix.Application;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Tests.BeamMaker;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.DataSource
{
    /// <summary>
    /// The main program's data source manager (060) chooses the data source panels for the source that
    /// its consumer connected: here the simulated beam source's trunk as the data server creates it (it
    /// supports ultracal and the video trigger, no power meter, auto exposure or custom frame format),
    /// with a camera's licensing given to it under the name the manager asks for.
    /// </summary>
    public sealed class SourcePanelTests
    {
        private static readonly List<DataSourceRibbonPanels> Licensed = new List<DataSourceRibbonPanels>
        {
            DataSourceRibbonPanels.STARTSTOP_RIBBON_PANEL, DataSourceRibbonPanels.ULTRACAL_RIBBON_PANEL,
            DataSourceRibbonPanels.VIDEO_TRIGGER_RIBBON_PANEL, DataSourceRibbonPanels.CONTROLS_RIBBON_PANEL,
        };

        private readonly ICoreLogicTrunk _source = BeamGeneratorTests.CreateTrunk();

        public SourcePanelTests()
        {
            // Connected as the data server connects the source that the program selected.
            var found = ((IRawDataSourceEnumerator)_source.GetInterfaceX("ENUMERATOR")).EnumerateDataSources();
            Assert.True(((IRawDataSource)_source.GetInterfaceX("RAW_DATA_SOURCE")).Connect(found.Single()));
        }

        private sealed class Licence : IRawDataSourceLicense
        {
            private readonly ApplicationTypes[] _editions;
            public Licence(params ApplicationTypes[] editions) => _editions = editions;
            public bool IsLicensed(ApplicationTypes applicationType) => _editions.Contains(applicationType);
            public string LicenseString => string.Join(",", _editions);
            public bool LicenseThisDataSource(List<ApplicationTypes> applicationTypes, out string userMessage) => throw new NotSupportedException();
            public bool LicenseThisDataSource(DateTime endDate, out string userMessage) => throw new NotSupportedException();
        }

        private List<DataSourceRibbonPanels> Panels(ApplicationTypes edition, bool factoryOpen, out string message) =>
            BeamGageDataSourceManager.SourcePanels(_source, edition, factoryOpen, out message);

        [Fact]
        public void ASourceLicensedForTheEdition_GetsThePanelsOfItsFeatures_AnUnlicensedOneTheLicencePanelUnlessTheFactoryIsOpen()
        {
            // A source without licensing (the simulated one as it is) is never refused.
            Assert.Equal(Licensed, Panels(ApplicationTypes.BeamGage, false, out var message));
            Assert.Null(message);

            _source.AddInterfaceX("LICENSING", new Licence(ApplicationTypes.BeamGage));
            Assert.Equal(Licensed, Panels(ApplicationTypes.BeamGage, false, out message));
            Assert.Equal(new List<DataSourceRibbonPanels> { DataSourceRibbonPanels.LICENSE_RIBBON_PANEL }, Panels(ApplicationTypes.BeamMic, false, out message));
            Assert.Null(message);
            Assert.Equal(Licensed, Panels(ApplicationTypes.BeamMic, true, out message));
        }

        [Fact]
        public void AMultiplexer_IsNotAskedForItsLicence_AndGetsItsOwnControlsAlone()
        {
            _source.AddInterfaceX("LICENSING", new Licence());
            _source.AddInterfaceX(RawDataSourceInterfaces.RawDataSourceMultiplexer.ToString(), new object());
            Assert.Equal(new List<DataSourceRibbonPanels> { DataSourceRibbonPanels.CONTROLS_RIBBON_PANEL }, Panels(ApplicationTypes.BeamGage, false, out var message));
            Assert.Null(message);
        }

        [Fact]
        public void AnUnlicensedSource_IsToldOfTheEditionItIsLicensedFor_TheProfessionalOneBeforeTheStandardOne()
        {
            _source.AddInterfaceX("LICENSING", new Licence(ApplicationTypes.BeamGageStandard, ApplicationTypes.BeamGageProfessional));
            Assert.Equal(new List<DataSourceRibbonPanels> { DataSourceRibbonPanels.LICENSE_RIBBON_PANEL }, Panels(ApplicationTypes.BeamSquared, false, out var message));
            Assert.StartsWith("This is BeamSquared.\n\rYour camera is licensed for BeamGage Professional.", message);

            _source.AddInterfaceX("LICENSING", new Licence(ApplicationTypes.BeamGageStandard, ApplicationTypes.BeamSquared));
            Panels(ApplicationTypes.BeamGageProfessional, false, out message);
            Assert.StartsWith("This is BeamGage Professional.\n\rYour camera is licensed for BeamGage Standard.", message);
        }
    }
}
