/*
 * Relays frame-index change notifications for the file preview. Callers invoke
 * CurrentFrameIndexChanged, FirstFrameIndexChanged or LastFrameIndexChanged. Each one raises the
 * matching event with the same sender, and does nothing when there are no subscribers.
 */
namespace Fenreria.Source.FileConsole.UI
{
  using System;
  using Fenreria.Interfaces.FileConsole;
  using Fenreria.TreePattern;
  using Fenreria.TreePattern.Interfaces;

  public class FilePreviewRouter : SingletonRefObject, IFilePreviewChange
  {
    /// <summary>
    /// A GUID for each instance, exposed through UniqueKey.
    /// </summary>
    private String _uniqueKey = Guid.NewGuid().ToString();

    #region IFilePreviewChange Members

    public event Fenreria.Interfaces.Events.Void_Object CurrentFrameIndexChange;
    public event Fenreria.Interfaces.Events.Void_Object FirstFrameIndexChange;
    public event Fenreria.Interfaces.Events.Void_Object LastFrameIndexChange;

    public string UniqueKey
    {
      get
      {
        return _uniqueKey;
      }
    }

    public void CurrentFrameIndexChanged(Object sender)
    {
      if (CurrentFrameIndexChange != null)
      {
        CurrentFrameIndexChange(sender);
      }
    }

    public void FirstFrameIndexChanged(Object sender)
    {
      if (FirstFrameIndexChange != null)
      {
        FirstFrameIndexChange(sender);
      }
    }

    public void LastFrameIndexChanged(Object sender)
    {
      if (LastFrameIndexChange != null)
      {
        LastFrameIndexChange(sender);
      }
    }

    #endregion
  }
}
