/*
 * Relays file-console access notifications, covering file preview, playback file, playback rate
 * and capture settings. A caller invokes an XOnChanged method, and it raises the matching
 * XOnChange event with the same sender. CaptureSettingsVC listens to CaptureSettingsOnChange and
 * reads the new flag from the sender.
 */
namespace Fenreria.Source.FileConsole.UI
{
  using System;
  using Fenreria.Interfaces.FileConsole;
  using Fenreria.TreePattern;
  using Fenreria.TreePattern.Interfaces;

  public class FileConsoleAccessRouter : SingletonRefObject, IFileConsoleAccessChange
  {
    /// <summary>
    /// A GUID for each instance, used as this router's key.
    /// </summary>
    private String _uniqueKey = Guid.NewGuid().ToString();

    #region IFileConsoleAccessChange Members

    public event Fenreria.Interfaces.Events.Void_Object FilePreviewOnChange;
    public event Fenreria.Interfaces.Events.Void_Object PlaybackFileOnChange;
    public event Fenreria.Interfaces.Events.Void_Object PlaybackRateOnChange;
    public event Fenreria.Interfaces.Events.Void_Object CaptureSettingsOnChange;

    public string UniqueKey
    {
      get
      {
        return _uniqueKey;
      }
    }

    /// <summary>
    /// Each XOnChanged method below does nothing when its event has no subscribers; otherwise it
    /// forwards the sender unchanged.
    /// </summary>
    public void FilePreviewOnChanged(Object sender)
    {
      if (FilePreviewOnChange != null)
      {
        FilePreviewOnChange(sender);
      }
    }

    public void PlaybackFileOnChanged(Object sender)
    {
      if (PlaybackFileOnChange != null)
      {
        PlaybackFileOnChange(sender);
      }
    }

    public void PlaybackRateOnChanged(Object sender)
    {
      if (PlaybackRateOnChange != null)
      {
        PlaybackRateOnChange(sender);
      }
    }

    public void CaptureSettingsOnChanged(Object sender)
    {
      if (CaptureSettingsOnChange != null)
      {
        CaptureSettingsOnChange(sender);
      }
    }

    #endregion
  }
}
