/*
 * Relays capture-setting change notifications to local subscribers. Whoever holds this object
 * calls one of the ten XChanged methods, and each one raises the matching XChange event with the
 * same sender. Listeners subscribe to the events they care about and then read the new value from
 * the sender object. Apart from the events, the only state is a per-instance key.
 */
using System;

namespace Fenreria.Source.FileConsole.UI
{
  using Fenreria.Interfaces.FileConsole;
  using Fenreria.TreePattern;
  using Fenreria.TreePattern.Interfaces;

  public class CaptureSettingsRouter : SingletonRefObject, ICaptureSettingsChange
  {
    /// <summary>
    /// A new GUID for each router instance, so two routers never share a key even though they have
    /// the same type.
    /// </summary>
    private string _uniqueKey = Guid.NewGuid().ToString();

    #region ICaptureSettingsChange Members

    /// <summary>
    /// Each event is a Void_Object delegate that takes only the sender. Listeners read the changed
    /// value from the sender, not from event arguments.
    /// </summary>
    public event Fenreria.Interfaces.Events.Void_Object FramesSummedChange;
    public event Fenreria.Interfaces.Events.Void_Object FramesAveragedChange;
    public event Fenreria.Interfaces.Events.Void_Object BadPixelCorrectedChange;
    public event Fenreria.Interfaces.Events.Void_Object ConvolvedChange;
    public event Fenreria.Interfaces.Events.Void_Object InvertedChange;
    public event Fenreria.Interfaces.Events.Void_Object ClippedChange;
    public event Fenreria.Interfaces.Events.Void_Object UltracalSubtractedChange;
    public event Fenreria.Interfaces.Events.Void_Object ReferenceSubtractedChange;
    public event Fenreria.Interfaces.Events.Void_Object GainCorrectedChange;
    public event Fenreria.Interfaces.Events.Void_Object RealTimeRateChange;

    /// <summary>
    /// Stays the same for the router's lifetime.
    /// </summary>
    public string UniqueKey
    {
      get
      {
        return _uniqueKey;
      }
    }

    /// <summary>
    /// Every XChanged method below follows the same pattern. If the matching event has no
    /// subscribers it does nothing; otherwise it passes the sender through unchanged.
    /// </summary>
    public void FramesSummedChanged(Object sender)
    {
      if (FramesSummedChange != null)
      {
        FramesSummedChange(sender);
      }
    }

    public void FramesAveragedChanged(Object sender)
    {
      if (FramesAveragedChange != null)
      {
        FramesAveragedChange(sender);
      }
    }

    public void BadPixelCorrectedChanged(Object sender)
    {
      if (BadPixelCorrectedChange != null)
      {
        BadPixelCorrectedChange(sender);
      }
    }

    public void ConvolvedChanged(Object sender)
    {
      if (ConvolvedChange != null)
      {
        ConvolvedChange(sender);
      }
    }

    public void InvertedChanged(Object sender)
    {
      if (InvertedChange != null)
      {
        InvertedChange(sender);
      }
    }

    public void ClippedChanged(Object sender)
    {
      if (ClippedChange != null)
      {
        ClippedChange(sender);
      }
    }

    public void UltracalSubtractedChanged(Object sender)
    {
      if (UltracalSubtractedChange != null)
      {
        UltracalSubtractedChange(sender);
      }
    }

    public void ReferenceSubtractedChanged(Object sender)
    {
      if (ReferenceSubtractedChange != null)
      {
        ReferenceSubtractedChange(sender);
      }
    }

    public void GainCorrectedChanged(Object sender)
    {
      if (GainCorrectedChange != null)
      {
        GainCorrectedChange(sender);
      }
    }

    public void RealTimeRateChanged(Object sender)
    {
      if (RealTimeRateChange != null)
      {
        RealTimeRateChange(sender);
      }
    }

    #endregion
  }
}
