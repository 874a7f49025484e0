/*
 * Produces simulated raw frames paced by a frame-rate source: each rate tick adds a credit to
 * _spinCount and signals an event, and Read consumes one credit per frame, blocking while running
 * with no credit. Read numbers and timestamps the frame, lets BeamGenerator sum the beam layers
 * and render the image, tags the data source, runs the video trigger check and can fill in a
 * simulated power-meter reading with Gaussian noise. Start and Stop toggle pacing and the
 * BMFrameRate timer, and Stop also releases any blocked reader.
 */
using System;
using System.Threading;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Frame;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Source.BeamMaker
{
  public class BMRawCapture : SingletonRefObject, IRawCapture, IBeamMakerWithPowerMeter
  {
    private IBeamMaker _beamMaker;
    protected ICoreLogicTrunk _bmTrunk;
    private readonly BeamGenerator _generator = new BeamGenerator();

    private IBMRawDataSource _rawDataSource;
    private int _spinCount;
    private readonly ManualResetEvent _returnFrameOnRateEvent = new ManualResetEvent(false);
    private bool _running = false;

    private ulong _sequenceId;
    private Random _random = new Random(DateTime.Now.Millisecond);
    private INoise _noise;

    public BMRawCapture(ICoreLogicTrunk trunk)
    {
      _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMRawCapture");

      // After registration the router is held only by the trunk; its rate-due event drives the
      // pacing handler below.
      FrameRateRouter _rateRouter = new FrameRateRouter("BMRawCapture");
      _rateRouter.CurrentRateEventDueChange += new Void_Object(rateRouter_CurrentRateEventDueChange);
      _bmTrunk.AddCallback(_rateRouter);
    }

    private void rateRouter_CurrentRateEventDueChange(object sender)
    {
      _spinCount++;
      // A counter at or below zero, left by reads made while stopped, must be paid back by ticks
      // before the event is signalled again.
      if (_spinCount > 0)
        _returnFrameOnRateEvent.Set();

      // Credits are capped at 5, so after a stall Read can return at most five frames without
      // waiting before pacing resumes.
      if (_spinCount > 5)
      {
        Thread.Sleep(0);
        _spinCount = 5;
      }
    }

    #region IRawCapture
    public void SetSharedBuffers(IRawFrame[] sharedBuffers)
    {
    }

    public uint MinBuffersRequired
    {
      get { return 1; }
    }
    #endregion

    #region IBeamMakerWithPowerMeter
    public bool UsePowerMeter { get; set; }
    #endregion IBeamMakerWithPowerMeter

    public void UnlockBuffer(uint bufferIndex)
    {
    }

    public bool Read(ref IRawFrame frame)
    {
      if (_running && _spinCount <= 0)
      {
        // Reset and then re-check: a tick arriving between the first test and the Reset has
        // already raised _spinCount, so the second test skips the wait instead of blocking until
        // the next tick.
        _returnFrameOnRateEvent.Reset();
        if (_running && _spinCount <= 0)
          _returnFrameOnRateEvent.WaitOne();
      }

      // When not running the wait is skipped, so the counter can drop below zero.
      _spinCount--;

      ++_sequenceId;
      frame.SequenceID = _sequenceId;
      frame.TimeStamp = DateTime.Now;
      if (_rawDataSource == null)
        _rawDataSource = _bmTrunk.GetInterfaceX(@"RAW_DATA_SOURCE") as IBMRawDataSource;

      // Bit encoding is copied only when the frame buffer size matches the current format.
      if (frame.FrameIntSize == _rawDataSource.CurrentFrameFormat.FrameIntSize)
        frame.BitEncoding = _rawDataSource.CurrentFrameFormat.BitEncoding;

      try
      {
        _generator.SumBeamLayers(_bmTrunk, ref frame);

        _generator.GenerateFrame(ref frame);
      }
      catch { return false; }

      var frameMetadata = frame as IFrameMetadata;
      if (frameMetadata != null)
        if (_rawDataSource.DataSourceInfo != null)
          frameMetadata.SetMetadata<string>(FrameMetadataKeys.DataSource, _rawDataSource.DataSourceInfo.ModelNumber);
      _rawDataSource.CheckVideoTrigger(ref frame);
      if (UsePowerMeter)
        CheckPowerMeter(ref frame);

      return true;
    }

    private double NoiseDeviation(ref IRawFrame frame)
    {
      if (_noise == null)
        _noise = _bmTrunk.GetInterfaceX(@"NOISE") as INoise;

      var dist = _noise.NoiseType;

      switch (dist)
      {
        case NoiseDistribution.Gaussian:
          {
            // Box–Muller transform: 1 - NextDouble lies in (0, 1], which keeps Math.Log(u1)
            // finite. The deviation is then divided by 2^BitsPerPixel; with 8 bits and 60 dB it is
            // 0.256 / 256 = 0.001 times the standard normal draw.
            var u1 = 1.0 - _random.NextDouble();
            var u2 = 1.0 - _random.NextDouble();

            var randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) *
                       Math.Sin(2.0 * Math.PI * u2);

            var noise = _noise.StdDevNoise / (1L << frame.BitsPerPixel) * randStdNormal;
            return noise;
          }
      }
      return 0.0;
    }

    private void CheckPowerMeter(ref IRawFrame frame)
    {
      // Status starts as NONE and the catch sets it back to NONE, so a missing BEAMMAKER or NOISE
      // interface leaves the frame marked as having no energy reading.
      frame.Energy.Status = EnergySource.NONE;
      try
      {
        if (_beamMaker == null)
          _beamMaker = _bmTrunk.GetInterfaceX(@"BEAMMAKER") as IBeamMaker;

        frame.Energy.Status = EnergySource.POWER_METER;
        frame.Energy.Beam = _beamMaker.BeamPower + NoiseDeviation(ref frame);
        frame.Energy.UnitQuantifier = EnergyUnitQuantifier.None;
        frame.Energy.UnitBase = EnergyUnitBase.Energy;
      }
      catch
      {
        frame.Energy.Status = EnergySource.NONE;
      }
    }

    public void Start()
    {
      _running = true;
      var frameRate = _bmTrunk.GetInterfaceX("FRAMERATE") as BMFrameRate;
      frameRate.StartTimer();
    }

    public void Stop()
    {
      _running = false;
      var frameRate = _bmTrunk.GetInterfaceX("FRAMERATE") as BMFrameRate;
      frameRate.StopTimer();
      // Setting the event wakes a Read blocked in WaitOne; with _running now false, later reads do
      // not wait.
      _returnFrameOnRateEvent.Set();
    }
  }
}
