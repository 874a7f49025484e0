/*
 * Extension methods on IDSInfo that copy an info under another machine name and classify a data
 * source by model. Most checks compare DataSourceName case-insensitively against one fixed name.
 * The "?." followed by "== true" turns a null info into false. The Lucam-model checks go through
 * IsQuabevel using the enum member's name. IsPGR2 compares the file name instead.
 */
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Shared;
using System;

namespace Fenreria.Interfaces.DataSource
{
  public static class DSInfoExtensions
  {
    public static IDSInfo ChangeMachineName(this IDSInfo dsInfo, string machineName)
    {
      if (dsInfo == null)
      {
        throw new ArgumentNullException(nameof(dsInfo));
      }
      else
      {
        // Builds a new DataSourceInfo from the same source name, serial number, file name and
        // model number, and assigns Options across. The input info is left unchanged.
        return new DataSourceInfo(machineName, dsInfo.DataSourceName, dsInfo.SerialNumber, dsInfo.FileName, dsInfo.ModelNumber) { Options = dsInfo.Options };
      }
    }
    /// <summary>
    /// True for either of the two model names, so every info that passes IsBaslerNonNIR also passes
    /// this check.
    /// </summary>
    public static bool IsBasler(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("acA2000-50gmNIR") == true || dsInfo?.DataSourceName.CaseInsensitiveEquals("acA2000-50gm") == true;
    }

    public static bool IsBaslerNonNIR(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("acA2000-50gm") == true;
    }

    public static bool IsBeamMaker(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("BeamMaker") == true;
    }

    public static bool IsFileConsole(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("FileConsole") == true;
    }

    public static bool IsL11059(this IDSInfo dsInfo)
    {
      // A null dsInfo is handled inside IsQuabevel and gives false.
      return IsQuabevel(dsInfo, LucamModel.LW11050);
    }

    /// <summary>
    /// The explicit null check repeats the one inside IsQuabevel, so a null info gives false either
    /// way.
    /// </summary>
    public static bool IsLt225(this IDSInfo dsInfo)
    {
      return dsInfo != null && IsQuabevel(dsInfo, LucamModel.LT225);
    }

    /// <summary>
    /// A null info is handled inside IsQuabevel.
    /// </summary>
    public static bool IsLt665(this IDSInfo dsInfo)
    {
      return IsQuabevel(dsInfo, LucamModel.LT665);
    }

    public static bool IsPGR2(this IDSInfo dsInfo)
    {
      // Both sides are lower-cased, so the file-name match ignores case the same way the name
      // checks do.
      return dsInfo != null && dsInfo.FileName.ToLower().Equals("Fenreria.Source.PGR2.dll".ToLower());
    }

    public static bool IsSP1201(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP1201") == true;
    }

    public static bool IsSP1203(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP1203") == true;
    }

    public static bool IsSP301Q(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP301Q") == true;
    }

    public static bool IsSP300(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP300") == true;
    }

    public static bool IsSP907(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP907") == true;
    }

    /// <summary>
    /// Each SP check matches its exact name only, so "SP920s" and "SP920g" do not count as SP920.
    /// </summary>
    public static bool IsSP920(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP920") == true;
    }

    public static bool IsSP920s(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP920s") == true;
    }

    public static bool IsSP920g(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP920g") == true;
    }

    public static bool IsSP928(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP928") == true;
    }

    public static bool IsSP932U(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP932U") == true;
    }

    public static bool IsSP203P(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP203P") == true;
    }

    public static bool IsSP504S(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP504S") == true;
    }

    public static bool IsSP204S(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP204S") == true;
    }

    public static bool IsSP402S(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP402S") == true;
    }

    public static bool IsSP403P(this IDSInfo dsInfo)
    {
      return dsInfo?.DataSourceName.CaseInsensitiveEquals("SP403P") == true;
    }

    /// <summary>
    /// The enum member's name is the expected data source name, so renaming a LucamModel member
    /// changes what matches.
    /// </summary>
    private static bool IsQuabevel(this IDSInfo dsInfo, LucamModel model)
    {
      return dsInfo != null && dsInfo.DataSourceName.CaseInsensitiveEquals(model.ToString());
    }
  }
}
