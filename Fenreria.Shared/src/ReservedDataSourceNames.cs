/*
 * Collects fixed strings for data sources: reserved source names, source plug-in assembly file
 * names, and camera model names. All are const, so their values are copied into every compiled
 * caller, and changing one means rebuilding each assembly that uses it.
 */
namespace Fenreria.Shared
{
    public static class ReservedDataSourceNames
    {
        public const string FILE_CONSOLE = "FileConsole";
        public const string BEAM_MAKER = "BeamMaker";
        /// <summary>
        /// The constant below is a prefix of this value, so a StartsWith check against it would
        /// also accept this name; exact comparison keeps the two apart.
        /// </summary>
        public const string BASLER = "acA2000-50gmNIR";
        public const string BASLER_NON_NIR = "acA2000-50gm";

        /// <summary>
        /// Assembly file names carry the .dll extension, so comparing them with a bare assembly
        /// name that lacks the extension would not match.
        /// </summary>
        public const string BEAMMAKER_SOURCE_DLL = "Fenreria.Source.BeamMaker.dll";
        public const string FILECONSOLE_SOURCE_DLL = "Fenreria.Source.FileConsole.dll";
        public const string PGR2_SOURCE_DLL = "Fenreria.Source.PGR2.dll";
        public const string PLEORA_SOURCE_DLL = "Fenreria.Source.Pleora.dll";
        public const string QUABEVEL_SOURCE_DLL = "Fenreria.Source.QuabevelCamera.dll";
        public const string ALLIED_VISION_SOURCE_DLL = "Fenreria.Source.AlliedVision.dll";
        public const string ELRENO_SOURCE_DLL = "Fenreria.Source.Elreno.dll";
        public const string SWIR_SOURCE_DLL = "Fenreria.Source.Swir.dll";
        public const string BASLER_SOURCE_DLL = "Fenreria.Source.Basler.dll";
        public const string PYROCAM_IV_SOURCE_DLL = "Fenreria.Source.Pyrocam.IV.dll";
        public const string VIMBA_SOURCE_DLL = "Fenreria.Source.Vimba.dll";

        /// <summary>
        /// Model codes are case-sensitive under ordinal comparison, so SP920s and SP920 stay
        /// distinct, and SP920 is a prefix of both SP920s and SP920g, so a prefix match would not
        /// tell them apart.
        /// </summary>
        public const string PGR2_SP907_MODEL_NAME = "SP907";
        public const string PGR2_SP928_MODEL_NAME = "SP928";
        public const string PGR2_SP932_MODEL_NAME = "SP932";
        public const string PGR2_SP920_MODEL_NAME = "SP920";
        public const string PGR2_SP920s_MODEL_NAME = "SP920s";
        public const string PGR2_SP920_G_MODEL_NAME = "SP920g";
        public const string PGR2_SP300_MODEL_NAME = "SP300";
        public const string ALLIED_SP1201_MODEL_NAME = "SP1201";
        public const string ALLIED_SP1203_MODEL_NAME = "SP1203";
        public const string QUABEVEL_LT225_MODEL_NAME = "LT225";
        public const string QUABEVEL_LT665_MODEL_NAME = "LT665";
        public const string QUABEVEL_LT2470_MODEL_NAME = "SP204S";
        public const string QUABEVEL_SP402S_MODEL_NAME = "SP402S";
        public const string QUABEVEL_SP403P_MODEL_NAME = "SP403P";
        public const string QUABEVEL_SP932U_MODEL_NAME = "SP932U";
        public const string QUABEVEL_SP203P_MODEL_NAME = "SP203P";
        public const string QUABEVEL_SP204S_MODEL_NAME = "SP204S";
        public const string SWIR_SP301Q_MODEL_NAME = "SP301Q";
        public const string VIMBA_SP932A_MODEL_NAME = "SP932A";
        public const string VIMBA_SP504S_MODEL_NAME = "SP504S";
        public const string VIMBA_SP4096G_MODEL_NAME = "SP4096G";
        /// <summary>
        /// These names use underscores inside the name, unlike the short model codes above.
        /// </summary>
        public const string PYROCAM_IV_MODEL_NAME = "Pyrocam_IV";
        public const string PYROCAM_IIIHR_MODEL_NAME = "Pyrocam_III_HR";
        public const string NANOSCAN_MODEL_NAME = "NanoScan";
    }
}
