/*
 * Event data pairing a changed setting with its new value, typed as object; both are fixed at
 * construction.
 */
using System;

namespace Fenreria.Interfaces.ResultEngine
{
  public class ProgrammableSettingChangeEventArgs : EventArgs
  {
    public ProgrammableSettingChangeEventArgs(IProgrammableSetting setting, object value)
    {
      Setting = setting;
      Value = value;
    }

    public IProgrammableSetting Setting { get; }
    public object Value { get; }
  }
}
