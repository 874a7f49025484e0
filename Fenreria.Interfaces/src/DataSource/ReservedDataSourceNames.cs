/*
 * Fixed data source names that DSInfoExtensions compares with DataSourceName.
 */
namespace Fenreria.Interfaces.DataSource
{
  public static class ReservedDataSourceNames
  {
    public const string FILE_CONSOLE = "FileConsole";
    public const string BEAM_MAKER = "BeamMaker";
  }
}
