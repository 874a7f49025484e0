/*
 * Checks whether a data source is the file console or the beam maker by exact name; a null source
 * gives false.
 */
namespace Fenreria.Interfaces.DataSource
{
  public static class DSInfoExtensions
  {
    public static bool IsFileConsole(this IDSInfo dsInfo)
    {
      if (dsInfo == null)
      {
        return false;
      }

      // String == compares ordinally and is case-sensitive, so "fileconsole" gives false.
      return dsInfo.DataSourceName == ReservedDataSourceNames.FILE_CONSOLE;
    }

    public static bool IsBeamMaker(this IDSInfo dsInfo)
    {
      if (dsInfo == null)
      {
        return false;
      }

      return dsInfo.DataSourceName == ReservedDataSourceNames.BEAM_MAKER;
    }
  }
}
