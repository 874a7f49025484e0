using System;
using Microsoft.Win32;

namespace Fenreria.Remoting
{
  public static class ChannelRegistryHelper
  {
    public const string CONSOLE_REGISTRY_NODE = "Software\\Fenreria\\ConsoleService";
    public const string CHANNEL_MODE_REGISTRY_VALUE_NAME = "ChannelMode";

    public static ChannelMode GetChannelMode(ChannelMode defaultMode = ChannelMode.Tcp)
    {
      using (RegistryKey registryKey1 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
      {
        using (RegistryKey registryKey2 = registryKey1.OpenSubKey("Software\\Fenreria\\ConsoleService"))
        {
          if (registryKey2 == null)
            return defaultMode;
          int num = (int) registryKey2.GetValue("ChannelMode", (int) defaultMode);
          return !Enum.IsDefined(typeof (ChannelMode), num) ? defaultMode : (ChannelMode) Enum.ToObject(typeof (ChannelMode), num);
        }
      }
    }
  }
}
