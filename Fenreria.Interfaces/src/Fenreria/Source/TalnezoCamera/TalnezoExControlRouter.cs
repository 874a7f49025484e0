/*
 * Fans out Talnezo camera setting changes: a call to one of the thirteen Changed methods
 * (NUCFileLoaded among them) raises the event paired with it by name, passing on the same sender.
 * Handlers receive only that sender, not the new setting value. Besides routing, the object
 * carries a client name and a key unique to each instance.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Talnezo;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera
{
  /// <summary>
  /// Routes Talnezo camera setting changes to subscribers; each Changed method raises the matching
  /// event with the caller's sender, and does nothing when no handler is attached.
  /// </summary>
  public class TalnezoExControlRouter : SingletonRefObject
    ,ITalnezoExControlChange
  {
    #region Constructor Code
    /// <summary>
    /// The name is stored as given and returned by ClientName; it is not checked, so null, empty or
    /// repeated names are kept.
    /// </summary>
    public TalnezoExControlRouter(string name)
    {
      _clientName = name;
      // A new GUID for each instance, in its 36-character hyphenated text form, so two routers
      // built with the same name still have different UniqueKey values.
      _uniqueKey = Guid.NewGuid().ToString();
    }
    #endregion

    #region Event Code

    // Handle the events associated with the TalnezoControl class (Single Instance).
    public event Void_Object LowGainChange;
    public event Void_Object ADCVinChange;
    public event Void_Object ADCVrefChange;
    public event Void_Object VDETCOMChange;
    public event Void_Object TempOffsetChange;
    public event Void_Object CoolingTempChange;
    public event Void_Object TemperatureChange;
    public event Void_Object HorzInvertChange;
    public event Void_Object ContinuousIntegrationChange;
    public event Void_Object CorrectionChange;
    public event Void_Object NUCFileNameChange;
    public event Void_Object NUCFileRecentListChange;
    public event Void_Object NUCFileLoad;

    /// <summary>
    /// Each method raises only its own event, so a handler on LowGainChange is never called for
    /// another setting. Handlers run in the order they were attached, and an exception from one
    /// stops the rest and reaches the caller.
    /// </summary>
    public void LowGainChanged(object sender)
    {
      if (LowGainChange != null)
      {
        LowGainChange(sender);
      }
    }
    public void ADCVinChanged(object sender)
    {
      if (ADCVinChange != null)
      {
        ADCVinChange(sender);
      }
    }
    public void ADCVrefChanged(object sender)
    {
      if (ADCVrefChange != null)
      {
        ADCVrefChange(sender);
      }
    }
    public void VDETCOMChanged(object sender)
    {
      if (VDETCOMChange != null)
      {
        VDETCOMChange(sender);
      }
    }
    public void TempOffsetChanged(object sender)
    {
      if (TempOffsetChange != null)
      {
        TempOffsetChange(sender);
      }
    }
    public void CoolingTempChanged(object sender)
    {
      if (CoolingTempChange != null)
      {
        CoolingTempChange(sender);
      }
    }
    public void TemperatureChanged(object sender)
    {
      if (TemperatureChange != null)
      {
        TemperatureChange(sender);
      }
    }
    public void HorzInvertChanged(object sender)
    {
      if (HorzInvertChange != null)
      {
        HorzInvertChange(sender);
      }
    }
    public void ContinuousIntegrationChanged(object sender)
    {
      if (ContinuousIntegrationChange != null)
      {
        ContinuousIntegrationChange(sender);
      }
    }
    public void CorrectionChanged(object sender)
    {
      if (CorrectionChange != null)
      {
        CorrectionChange(sender);
      }
    }
    public void NUCFileNameChanged(object sender)
    {
      if (NUCFileNameChange != null)
      {
        NUCFileNameChange(sender);
      }
    }
    public void NUCFileRecentListChanged(object sender)
    {
      if (NUCFileRecentListChange != null)
      {
        NUCFileRecentListChange(sender);
      }
    }
    /// <summary>
    /// Same effect as the explicit null checks above, written with the null-conditional operator;
    /// the event's name, NUCFileLoad, lacks the Change suffix.
    /// </summary>
    public void NUCFileLoaded(object sender)
    {
      NUCFileLoad?.Invoke(sender);
    }
    #endregion

    #region IUnqueness Members
    /// <summary>
    /// Set once in the constructor and read back unchanged through UniqueKey.
    /// </summary>
    private readonly string _uniqueKey;

    public string UniqueKey
    {
      get { return _uniqueKey; }
    }
    #endregion

    #region IClientIndentification Members
    private readonly string _clientName;

    public string ClientName
    {
      get { return _clientName; }
    }
    #endregion
  }
}
