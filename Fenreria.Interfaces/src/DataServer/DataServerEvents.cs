/*
 * Holds the delegate types for a new raw frame and a core error, which IConsumer's event and error
 * handler follow.
 */
namespace Fenreria.Interfaces.DataServer
{
  using System;

  public static class DataServerEvents
  {
    public delegate void _IRawFrame( IRawFrame frame );
    public delegate void _CoreError( Exception e );
  }
}
