using System.Linq;
using Fenreria.BeamDisplay.Manager;
using Fenreria.BeamProfile.Manager;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamProfile;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Tests.Shared;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.BeamDisplay
{
    /// <summary>
    /// The beam profiles as the main program makes them: its core hands the beam display manager's
    /// trunk on, and the beam profile manager's trunk gives the profiles, which follow the engine's
    /// profile along the beam display's cursor.
    /// </summary>
    public class BeamProfileTests
    {
        private readonly MainProgramTrunk _program = new MainProgramTrunk();
        private readonly ICoreLogicTrunk _profiles;

        public BeamProfileTests()
        {
            var beamDisplay = new BeamDisplayManager(_program);
            _program.AddInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_TRUNK.ToString(), beamDisplay.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_TRUNK.ToString()));
            var beamProfile = new BeamProfileManager(_program);
            _profiles = (ICoreLogicTrunk)beamProfile.GetInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_TRUNK.ToString());
        }

        /// <summary>
        /// An 8 bit camera's 64 by 48 frame whose every pixel differs (each row climbs along x by
        /// 3, each row lies 1 above the one below), its levels scaled up to the engine's 32 bits
        /// as the data source normalizes them.
        /// </summary>
        private static Frame Known()
        {
            var frame = new Frame(new RawFrame(64, 48, DataEncoding.L8, 1, 1, BinType.Binning)) { HasData = true };
            for (var y = 0; y < 48; y++)
            for (var x = 0; x < 64; x++)
            {
                frame.Data[y * 64 + x] = Level(x, y) << 23;
            }

            return frame;
        }

        private static int Level(int x, int y) => 3 * x + y;

        [Fact]
        public void The_horizontal_profile_along_the_cursors_row_has_the_frames_values_of_that_row()
        {
            var profile = (IBeamProfile)_profiles.GetInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_X.ToString());
            profile.Enable();
            // The engine's cursor, whose horizontal arm the profile follows.
            var cursor = (ICursor)_program.Engine.GetInterfaceX(ResultEngineInterfaces.CURSOR.ToString());

            _program.FrameComputers.Compute(Known());

            var row = (int)cursor.Center.Y;
            Assert.Equal(Enumerable.Range(0, 64).Select(x => (double)Level(x, row)), profile.ProfileData.Select(p => p.Y));
        }

        /// <summary>
        /// The vertical profile's line is steeper than 45 degrees: its points run in the reverse
        /// order of the scan, and each pairs a row's translated position with that row's value.
        /// </summary>
        [Fact]
        public void The_vertical_profile_pairs_each_rows_position_with_that_rows_value()
        {
            var profile = (IBeamProfile)_profiles.GetInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_Y.ToString());
            profile.Enable();
            var cursor = (ICursor)_program.Engine.GetInterfaceX(ResultEngineInterfaces.CURSOR.ToString());
            var rows = (ITranslateResults)_program.Translator.GetInterfaceX(ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString());

            _program.FrameComputers.Compute(Known());

            var column = (int)cursor.Center.X;
            var expected = Enumerable.Range(0, 48).Select(y => (rows.Translate(y), (double)Level(column, y))).OrderBy(p => p.Item1);
            Assert.Equal(expected, profile.ProfileData.Select(p => (p.X, p.Y)).OrderBy(p => p.Item1));
        }
    }
}
