/*
 * Declares seven int-backed enumerations, each numbered from zero without gaps and with explicit
 * values.
 */
namespace Fenreria.Source.TalnezoCamera
{
  /// <summary>
  /// Values run 0 to 8, so any member can index a nine-element array.
  /// </summary>
  public enum TalnezoAccessState : int
  {
    FRAMEFORMAT_ON = 0,
    FRAMERATE_ON = 1,
    EGB_ON = 2,
    TRIGGER_ON = 3,
    CAPTURE_ON = 4,
    XENICSINFO_ON = 5,
    XENICSFWINFO_ON = 6,
    XENICSCOOLING_ON = 7,
    XENICSCORRECTION_ON = 8
  }

  public enum TalnezoCoreLogicTrunkState : int
  {
    TALNEZO_ACCESS = 0,
    RAW_DATA_SOURCE = 1,
    EGB = 2,
    TRIGGER = 3,
    FRAME_RATE = 4,
    EX_CONTROL = 5
  }

  public enum TalnezoEGBState : int
  {
    EXPOSURE = 0,
    GAIN = 1,
    BLACKLEVEL = 2
  }

  public enum TalnezoExControlState : int
  {
    LOW_GAIN = 0,
    ADC_VREF = 1,
    COOLING_TEMP = 2,
    HORZ_INVERT = 3,
    CONT_INTEGRATION = 4,
    CORRECTION = 5,
    CAL_FILE_NAME = 6
  }

  public enum TalnezoFrameRateState : int
  {
    /// <summary>
    /// This is the only member, so it equals default(TalnezoFrameRateState).
    /// </summary>
    FRAMERATE = 0
  }

  /// <summary>
  /// An uninitialized field of this type reads as WIDTH, because the default value is 0.
  /// </summary>
  public enum TalnezoFrameSetterState : int
  {
    WIDTH = 0,
    HEIGHT = 1,
    BINTYPE = 2,
    BITENCODING = 3,
    BINNINGX = 4,
    BINNINGY = 5,
    OFFSETX = 6,
    OFFSETY = 7,
    MAXROIWIDTH = 8,
    MAXROIHEIGHT = 9
  }

  public enum TalnezoRawDataSourceState : int
  {
    CURRENT_FRAME_FORMAT = 0,
    CUSTOM_FRAME_FORMAT = 1,
    CUSTOM_ON = 2,
    FRAME_FORMAT_OBJ = 3,
    BITS_PER_PIXEL = 4,
    BINNING = 5,
    LENS = 6,
    GAMMA = 7
  }
}
