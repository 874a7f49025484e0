namespace Fenreria.Interfaces.Applications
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
    NANOSCAN = 10
  }
}
