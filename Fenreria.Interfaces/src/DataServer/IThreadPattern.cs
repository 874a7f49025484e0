/*
 * Describes a named, disposable worker with Run and Pause, a running flag, and three hook events
 * (PreWork, RunningFunction, PostWork) using the parameterless TPMethod delegate.
 */
namespace Fenreria.Interfaces.DataServer
{
    using System;

  public interface IThreadPattern : System.IDisposable
  {
    bool IsRunning { get; }
    void Pause();
    event ThreadPatternDelegate.TPMethod PostWork;
    event ThreadPatternDelegate.TPMethod PreWork;
    event ThreadPatternDelegate.TPMethod RunningFunction;
    void Run();
    string ThreadName{ get; }
  }
  public static class ThreadPatternDelegate
  {
    public delegate void TPMethod();
    public delegate void TPExceptionHandler( Exception e );
  }
}
