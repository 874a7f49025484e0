/*
 * Reads the channel mode from the ConsoleService key in the 64-bit HKLM view, falling back to
 * defaultMode when the key or value is missing.
 */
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
      using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
      {
        using (RegistryKey consoleKey = baseKey.OpenSubKey("Software\\Fenreria\\ConsoleService"))
        {
          if (consoleKey == null)
            return defaultMode;
          int channelModeValue = (int) consoleKey.GetValue("ChannelMode", (int) defaultMode);
          // A stored number that matches no ChannelMode member, e.g. 7, also yields defaultMode.
          return !Enum.IsDefined(typeof (ChannelMode), channelModeValue) ? defaultMode : (ChannelMode) Enum.ToObject(typeof (ChannelMode), channelModeValue);
        }
      }
    }
  }
}
