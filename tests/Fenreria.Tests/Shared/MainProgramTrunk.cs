using BG.ResultEngine;
using EvsaLix.Application;
using Fenreria.DataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Factory;
using Fenreria.Result.Translator;
using Fenreria.Tests.ResultEngine;
using Fenreria.TreePattern;

namespace Fenreria.Tests.Shared
{
    /// <summary>
    /// The main program's trunk as its core (004) fills it before it makes the beam display's,
    /// profile's and charts' managers: the data source trunk (the frame computers, processor,
    /// source selection, start and stop and frame buffer that the engine takes from it; the
    /// source is running), the BG result engine with the result factory and the translator on it,
    /// and the program's description under the two names that the parts ask for it by.
    /// </summary>
    internal sealed class MainProgramTrunk : CoreLogicTrunk
    {
        public readonly ResultEngineTests.FrameComputers FrameComputers = new ResultEngineTests.FrameComputers();
        public readonly CoreLogicTrunk DataSourceTrunk = new CoreLogicTrunk();
        public readonly BGResultEngineCLT Engine;
        public readonly ResultTranslatorCLT Translator;

        public MainProgramTrunk()
        {
            DataSourceTrunk.AddInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), new SourceSelection());
            DataSourceTrunk.AddInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString(), FrameComputers);
            DataSourceTrunk.AddInterfaceX(DataSourceInterfaces.PROCESSOR.ToString(), new ResultEngineTests.Processor());
            DataSourceTrunk.AddInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString(), new ResultsLibrariesTests.RunningSource());
            DataSourceTrunk.AddInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString(), new FrameBuffer(null, null));
            var program = EvsaLixApplication.FindApplicationInfo();
            Engine = new BGResultEngineCLT(DataSourceTrunk, new ResultFactory(program));
            Translator = new ResultTranslatorCLT(Engine);

            AddInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK), DataSourceTrunk);
            AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE), Engine);
            AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR), Translator);
            AddInterfaceX("APPLICATION_INFO", program);
            AddInterfaceX("ApplicationInfo", program);
        }
    }
}
