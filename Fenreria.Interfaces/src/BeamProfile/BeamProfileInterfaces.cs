/*
 * Names beam profile privileges, interfaces and state entries as enums whose members number from 0
 * in declaration order.
 */
namespace Fenreria.Interfaces.BeamProfile
{
  public enum BeamProfilePrivileges
  {
      BEAM_PROFILE_GRAPH_PRIVILEGE,
      BEAM_PROFILE_RESULTS_PRIVILEGE,
      BEAMPROFILE_CONTROL
  }
  public enum BeamProfileInterfaces
  {
    BEAM_PROFILE_TRUNK,
    BEAM_PROFILE_X,
    BEAM_PROFILE_Y,
    BEAM_PROFILE_UI
  }

  /// <summary>
  /// Inserting a member shifts every later value; a new entry before PEN would move PEN from 5 to
  /// 6.
  /// </summary>
  public enum BeamProfileStateNames
  {
    CURSOR,
    SHOW_PROFILE,
    SHOW_GAUSS_FIT,
    SHOW_BEAM_WIDTH,
    USE_CURSOR,
    PEN,
    SHOW_TOPHAT,
    PAN_V2, 
    ZOOM_V2, 
    OLD_UNITS,
    SHOW_CALIPER
  }
}
