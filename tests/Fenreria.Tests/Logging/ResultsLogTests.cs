using System.Collections.Generic;
using System.IO;
using System.Threading;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Logger;
using Fenreria.Result.Translator;
using Fenreria.Shared.Routers;
using Fenreria.Tests.ResultEngine;
using Fenreria.Tests.Shared;
using Xunit;

namespace Fenreria.Tests.Logging
{
    public class ResultsLogTests
    {
        /// <summary>
        /// The logger's results log (052) on the main program's trunk, as the logging persister
        /// factory makes it: a frame's line holds each result the results window shows, in the unit
        /// the user chose, under a header that names it with that unit.
        /// </summary>
        [Fact]
        public void A_frames_line_holds_the_shown_results_in_the_users_units()
        {
            var program = new MainProgramTrunk();
            var file = Path.GetTempFileName();
            var log = new ResultsPersister(program);
            log.SetFileName(file);
            log.InitializeFile(new Dictionary<string, object>(), LogFileAccessMode.OVERWRITE);
            var width = (ITranslatedResult)program.Translator.GetInterfaceX(
                $"{ResultTranslatorInterfaces.RESULT}.{ResultNames.D4SIGMA_X}.{nameof(MasterFrameName.FULL_FRAME)}.{ResultNames.DISPLAYED}");
            width.AddCallback(new TranslatedResultChangeRouter());
            ((TranslatorState)program.Translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString())).BeamWidthUnits = LengthUnits.Millimeters;

            program.FrameComputers.Compute(ResultsLibrariesTests.Build(64, 48, ResultsLibrariesTests.Spot(32, 24, 4), pixelScale: 5));
            log.WriteFrame(null);

            var lines = File.ReadAllLines(file);
            File.Delete(file);
            var separator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(separator + ResultNames.D4SIGMA_X + " mm", lines[0]);
            // 16 pixels of 5 µm.
            Assert.Equal(0.08, double.Parse(lines[1].Substring(lines[1].LastIndexOf(separator) + separator.Length)), 3);
        }
    }
}
