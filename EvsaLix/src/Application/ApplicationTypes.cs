namespace EvsaLix.Application
{
  public enum ApplicationTypes
  {
    /// <summary>
    /// The explicit numbers fix each value, so stored or transmitted values keep their meaning when
    /// entries are added or reordered.
    /// </summary>
    NONE=0,
    MODE_CHECK=1,

    /// <summary>
    /// Beam'R V6 STANDARD
    /// </summary>
    BG_STANDARD=2,

    /// <summary>
    /// Beam'R V6 PROFESSIONAL
    /// </summary>
    BG_PROFESSIONAL=3,

    /// <summary>
    /// Beam'R V6 ENTERPRISE
    /// </summary>
    BG_ENTERPRISE=4,

    /// <summary>
    /// BeamMic/BeamMicS
    /// </summary>
    BEAM_MIC=5,

    /// <summary>
    /// LBP2
    /// </summary>
    LBP2_SERIES=6,

    /// <summary>
    /// BeamWatch
    /// </summary>
    BEAMWATCH=7,

    /// <summary>
    /// BeamSquared
    /// </summary>
    BEAMSQUARED = 8,

    /// <summary>
    /// M200s
    /// </summary>
    M200s = 9,

    /// <summary>
    /// NanoScan
    /// </summary>
    NANOSCAN = 10,

    /// <summary>
    /// The names that the applications and their plug-ins use, each with its own number after the
    /// ones above; the names that the setup and data managers give one edition are that edition's
    /// program's value, so that a file written under one name is read under the other.
    /// </summary>
    AnalysisApp = 11,
    Analyzer = 12,
    AppFemtoScan = 13,
    AppMicroScan = 14,
    AppNanoScan = 15,
    AppPulsar = 16,
    BeamCast = 17,
    BeamCaster = 18,
    BeamGage = 19,
    BeamGageP = 20,
    BeamGageProfessional = 21,
    BeamGageSb = 22,
    BeamGageSi = 23,
    BeamGageStandard = 24,
    BeamMapMic = BeamMic,
    BeamMapProto = Standard,
    BeamMaster = 27,
    BeamMic = 28,
    BeamOn = 29,
    BeamOnPhone = 30,
    BeamPeek = 31,
    BeamProfiler = 32,
    BeamSquared = 33,
    BeamViewFX = 34,
    BeamViewFXII = 35,
    BeamWatch = 36,
    Beamstar = 37,
    Bench = 38,
    BigBeam = 39,
    CAMERA_SNAP = 40,
    CONSOLE = 41,
    Camera = 42,
    Computation = 43,
    Dashboard = 44,
    DataCaptor = 45,
    Demo = 46,
    DemoCamera = 47,
    EBeamGage = 48,
    EPSA = 49,
    FactoryTest = 50,
    Fenreria = 51,
    FileUtility = 52,
    FrameBuffer = 53,
    Full = 54,
    HEADLESS = 55,
    InProcess = 56,
    Laser = 57,
    LaserBeamAnalyzer = 58,
    M2 = 59,
    MAIN = 60,
    MODE_EXPLORER = 61,
    MPD = 62,
    Microscope = BeamMic,
    Modified = 64,
    Monitors_Plugin = 65,
    NA = 66,
    None = 67,
    Oscilloscope = 68,
    Portable = 69,
    Pro = BeamGage,
    Profiler = BeamGage,
    Propagator = 72,
    PtrAnalyzer = 73,
    PtrInspector = 74,
    PtrUserView = 75,
    Remote = 76,
    RingCore = 77,
    SCoP = 78,
    SDK = 79,
    Scripting = 80,
    ShowCalApp = 81,
    SpotROI = 82,
    Spotlight = 83,
    Stability = 84,
    Standard = 85,
    Studio = 86,
    Unknown = 87,
    Unlicensed = 88,
    WaveFront = 89,
    WaveFrontNT = 90,
    WinCamD = 91,
    WinRadAppOEM = 92,
    WincamSLT = 93,
    XY_Profiler = 94
  }
}
