/*
 * Picks TCP port numbers from a range read from an XML settings file, falling back to a built-in
 * range when the file is missing or cannot be loaded. GetConsoleServicePort returns the configured
 * start value itself. GetCCCPort searches the ports above it for one with no active TCP listener,
 * resuming just after the port it was last given. The search wraps around the range once and
 * throws when every port is taken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
  public static class PortFinder
  {
    #region Methods

    public static int FindConsoleServicePort()
    {
      // Always throws; only GetConsoleServicePort gives the console service port.
      throw new InvalidOperationException("The function FindConsoleServicePort() is to only be used for testing use GetConsoleServicePort");
    }

    public static int GetCCCPort(int lastPort)
    {
      if (lastPort > 0)
      {
        // Resumes one port after the previous result. For example, 10150 becomes a search starting
        // at 10151, and zero or a negative value starts at the bottom of the range.
        lastPort = lastPort + 1;
      }

      return GetPort(true, Math.Max(lastPort, 0));
    }

    public static int GetConsoleServicePort()
    {
      return GetKeyValue("start");
    }

    private static XmlDocument GetPortFinderXml()
    {
      string portFinderXmlFile = ConsoleRegistryHelper.GetPortFinderConfigPath();
      if (File.Exists(portFinderXmlFile))
      {
        try
        {
          var xPFinderDoc = new XmlDocument();
          xPFinderDoc.Load(portFinderXmlFile);
          return xPFinderDoc;
        }
        catch
        {
          // A file that exists but will not load as XML is treated like a missing file.
          return GetDefaultConfig();
        }
      }

      return GetDefaultConfig();
    }

    private static XmlDocument GetDefaultConfig()
    {
      var xmlDoc = new XmlDocument();
      string xml = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
                                           <portSettings>
                                             <start>10100</start>
                                             <count>1000</count>
                                           </portSettings>";

      xmlDoc.LoadXml(xml);
      return xmlDoc;
    }

    private static int GetKeyValue(string key)
    {
      XmlDocument xPFinderDoc = GetPortFinderXml();

      XmlNode xNode = xPFinderDoc.SelectSingleNode("/portSettings/" + key);

      String value = String.Empty;
      // Used when the node is absent or empty, so these values differ from the built-in document's
      // 10100 and 1000. The count falls back to 250.
      int intValue = 10010;

      if (key == "count")
      {
        intValue = 250;
      }

      if (xNode?.FirstChild != null)
      {
        try
        {
          value = xNode.FirstChild.Value;
          if ((value != null) && (value != String.Empty))
          {
            // A value that does not parse as an integer becomes InvalidDataException rather than a
            // default.
            intValue = Int32.Parse(value);
          }
        }
        catch (Exception ex)
        {
          throw new InvalidDataException("Error reading Application Configuration file for port range", ex);
        }
      }

      return intValue;
    }

    private static int GetPort(bool ranged, int startPoint)
    {
      int lowest = GetKeyValue("start");
      int count = GetKeyValue("count");

      if (!ranged)
      {
        startPoint = 0;
        // Non-ranged: the count becomes 0 below and the start becomes min, so only the start port
        // itself is tried.
        count = 1;
      }
      else
      {
        // Ranged: the start port is excluded. With the defaults 10100 and 1000, candidates run
        // from 10101 to 11099, because the call passes min 10101 and count 999.
        lowest = lowest + 1;
      }

      return GetPort(lowest, count - 1, startPoint);
    }

    private static int GetPort(int min, int count, int start)
    {
      // A start of zero or at or past the top of the range begins at min. For example, 11100 or
      // more becomes 10101 with the defaults.
      if (start == 0 || start >= min + count)
      {
        start = min;
      }

      if (min < 1024)
      {
        throw new ArgumentOutOfRangeException("Error reading Application Configuration file, Lowest Acceptable port number is 1024");
      }
      else
      {
        IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

        // Only ports with an active TCP listener count as taken. The list is a snapshot, so a port
        // can still be taken between this check and its use.
        IPEndPoint[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpListeners();
        var allPortNums = new List<int>();
        foreach (IPEndPoint endPoint in tcpConnInfoArray)
        {
          allPortNums.Add(endPoint.Port);
        }

        int originalStart = start;

        // Check if the port is used in the range of min - max
        do
        {
          if (!allPortNums.Contains(start))
          {
            return start;
          }

          start += 1;
          // Wraps from the top of the range back to min, and the loop stops after one full pass
          // back to the first port tried.
          if (start >= (min + count))
          {
            start = min;
          }
        }
        while (start != originalStart);

        throw new InvalidOperationException("No ports available in the range " + min + " to " + (min + count));
      }
    }
    #endregion
  }
}
