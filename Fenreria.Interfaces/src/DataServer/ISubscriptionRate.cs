namespace Fenreria.Interfaces.DataServer
{
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

  /// <summary>
  /// Reports whether the requested rate can be met.
  /// </summary>
  public enum subScriptionRateStatus
  {
    GOOD,
    INVALID_RATE,
    PROCESSING_SLOW,
    // What the data server's SubscriptionRate (014) reports: the rate holds, asks for more frames
    // than the camera gives, or a frame came past the expected sequence id (frames were missed).
    VALID,
    EXCEEDS_CAM_RATE,
    SEQ_ID_ALIAS
  }

  public interface ISubscriptionRate: ISupportServerChange, System.IDisposable, EvsaLix.Configuration.IPersistent
  {
      /// <summary>
      /// Sets the rate as frames per number of seconds. Burst mode is selected separately.
      /// </summary>
      void SetRate( uint frames, uint seconds, bool isBurst );
      IFrameRate CameraRate { set;}
      /// <summary>
      /// Returns whether the frame with this sequence ID should be consumed at the current rate.
      /// </summary>
      bool ConsumeFrame( ulong sequenceID );
      subScriptionRateStatus Status { get;}
      uint Frames { get; }
      uint Seconds { get; }
      bool Burst { get; }
  }
}
