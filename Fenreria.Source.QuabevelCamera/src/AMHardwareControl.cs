/*
 * Drives the accessory hardware of a camera through its general-purpose I/O lines. A background
 * thread, started by Connect, polls every BwamGpioInterval for external power, a debounced
 * overheat signal, shutter state and fan rotation. It raises IAMHardwareChange callbacks only when
 * a cached flag changes. Shutter and fan commands record the desired state and write it through
 * AMSync, which the poll also calls to restore the outputs after each probe. A shared lock keeps a
 * command's writes from interleaving with a poll. For one camera model it also pins the gain and
 * reads a body temperature from the selected power meter on each pass.
 */
using System;
using System.Threading;
using Fenreria.Interfaces.BeamWatchAM;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Events;

namespace Fenreria.Source.QuabevelCamera
{
   public class AMHardwareControl :
      SingletonRefObject,
      IAMHardwareControl,
      ISupportServerChange
   {
      private IQuabevelAPI _lucamAPI;
      private IMivelinComLMAPI _mivelinAPI;
      private const int GPI1 = 1;
      private const int GPO1 = 1;
      /// <summary>
      /// GPIO3 and GPIO4 are output bit masks (2 and 4) combined into probe patterns, while GPI1 is
      /// the bit that AMSync pulses.
      /// </summary>
      private const int GPIO3 = 2;
      private const int GPIO4 = 4;
      /// <summary>
      /// _shutterOpen and _fanSpinning hold the last polled state, while _shutterSetOpen and
      /// _fanSetOn hold the last commanded state that AMSync re-applies after every probe.
      /// </summary>
      private bool _shutterOpen = false;
      private bool _shutterSetOpen = false;
      private bool _fanSpinning = false;
      private bool _fanSetOn = false;
      private bool _overheat = false;
      private bool _externalPower = false;
      /// <summary>
      /// _isOnline gates every hardware access and also keeps the polling loop running, so clearing
      /// it stops the thread after its current pass.
      /// </summary>
      private bool _isOnline = false;
      private ICoreLogicTrunk _dsTrunk;
      private RawDataSourceRouter _dsRouter;

      private bool _isSP402S = false;
      /// <summary>
      /// Set from a GPIO probe on each poll, for that camera model only.
      /// </summary>
      private bool _extSP402SPower = false;
      private IEGB _egb;
      private const double SP402S_TARGET_GAIN = 4.5;

      /// <summary>
      /// Created lazily on the first poll and seeded with the current _overheat.
      /// </summary>
      private Debouncer _overheatDebounce;
      private double? _pmThermistorTemp;
      public const int OVERHEAT_DEBOUNCE_THRESHOLD = 3;
      private static readonly TimeSpan DefaultBwamGpioInterval = TimeSpan.FromMilliseconds(250);
      private readonly ServerChangeCollection<IAMHardwareChange> _beamWatchAMCallbacks =
         new ServerChangeCollection<IAMHardwareChange>();
      /// <summary>
      /// Serializes the GPIO probe sequence with the public shutter and fan commands.
      /// </summary>
      private readonly object _readWriteLock = new object();

      /// <summary>
      /// This is the interval the thread will follow when reading state
      /// from the BurstWatchAM device.
      /// </summary>
      public TimeSpan BwamGpioInterval { get; set; } = DefaultBwamGpioInterval;

      /// <summary>
      /// Resolves the camera API, which is required and throws if missing, along with the optional
      /// gain control and the model check. It then subscribes to online changes, starts polling at
      /// once through Connect and, for that model, hooks power-meter selection.
      /// </summary>
      public AMHardwareControl(ICoreLogicTrunk dsTrunk)
      {
         _dsTrunk = dsTrunk;
         _isSP402S = (dsTrunk.GetInterfaceX("RAW_DATA_SOURCE") as IQuabevelRawDataSource)?.LucamModel == LucamModel.LU120M_NIR_SENSE;

         _lucamAPI = (IQuabevelAPI)dsTrunk.GetInterfaceX("LUCAM_CAMERA_API");
         _egb = dsTrunk.GetInterfaceX("EGB") as IEGB;

         if (_lucamAPI == null)
         {
            throw new InvalidOperationException("QuabevelCameraAPI not found in datasource trunk");
         }
         _dsRouter = new RawDataSourceRouter("AMHardwareControl");
         _dsRouter.CameraOnlineChange += CameraOnlineChange;

         (dsTrunk?.GetInterfaceX("RAW_DATA_SOURCE") as IRawDataSourceAM).AddCallback(_dsRouter);

         Connect();
         MonitorPowerMeter();
      }

      /// <summary>
      /// Mirrors the data source's online flag, so going offline also ends the polling loop, and
      /// then re-applies the target gain.
      /// </summary>
      private void CameraOnlineChange(object sender)
      {
         if (sender is IRawDataSourceAM dsAM)
         {
            _isOnline = dsAM.IsOnline;
         }

         UpdateGain();
      }

      public void Connect()
      {
         // A second call while already online returns without starting another thread.
         if (_isOnline)
         {
            return;
         }

         _isOnline = true;

         // External power is read and published before the thread starts, so listeners have a
         // value before the first poll.
         bool extternalPowerIsOn = ExternalPowerIsAvailable();

         CallAllOnChange(ref _externalPower, extternalPowerIsOn,
            cb => cb.ExternalPowerChanged(this));

         string threadName = "AMHardwareControl";

         // The loop re-checks _isOnline on each pass, sleeping BwamGpioInterval between passes on
         // top of the 1 ms probe sleeps.
         var thread = new Thread(() =>
         {
            while (_isOnline)
            {
               CheckBWAMStatus();
               ReadPMThermistor();
               Thread.Sleep(BwamGpioInterval);
            }
         })
         { Name = threadName, IsBackground = true };

         thread.Start();
         _beamWatchAMCallbacks.CallAll(cb => cb.ThermistorBodyAvailableChanged(this));
      }

      public void Disconnect()
      {
         // Only clears the flag: the polling thread finishes its current pass and exits, and the
         // outputs stay as last written.
         _isOnline = false;
      }

      /// <summary>
      /// Only IAMHardwareChange listeners are accepted, and any other IServerChange type throws.
      /// </summary>
      public bool AddCallback(IServerChange callback)
      {
         if (callback is IAMHardwareChange amC)
            return _beamWatchAMCallbacks.AddCallback(callback as IAMHardwareChange);

         throw new Exception("Expected callback to by type IAMHardwareChange");
      }

      public bool RemoveCallback(IServerChange callback)
      {
         if (callback is IAMHardwareChange amC)
            return _beamWatchAMCallbacks.RemoveCallback(callback as IAMHardwareChange);

         throw new Exception("Expected callback to by type IAMHardwareChange");
      }

      /// <summary>
      /// Pushes the current-state notifications to one listener so it can sync without waiting for
      /// a change.
      /// </summary>
      public void EventRefresh(IServerChange callback)
      {
         if (callback is IAMHardwareChange amc)
         {
            amc.FanChanged(this);
            amc.FanChanged(this);
            amc.CameraThermistorTripped(this);
            amc.ShutterChanged(this);
            amc.ExternalPowerChanged(this);
            amc.ThermistorBodyAvailableChanged(this);
            amc.ThermistorBodyTempChanged(this);
         }
         else
            throw new Exception("Expected callback to by type IAMHardwareChange");
      }

      /// <summary>
      /// True only while online with a camera API and when the last poll saw power.
      /// </summary>
      public bool ExternalPower => _isOnline && _lucamAPI != null && _externalPower;

      private bool ExternalPowerIsAvailable()
      {
         if (_isSP402S)
         {
            // this hardware does not expose _externalPower via GPIO, so we will have to use a static variable
            return _extSP402SPower || true;
         }
         // Power is taken from the top bit of a camera property flag, where a set bit means
         // available.
         var prop = _lucamAPI.LucamGetPropertyFlag((LucamCameraProperties)180);

         return ((int)prop & 0x80000000) != 0;
      }

      private void UpdateGain()
      {
         // Applies only to that camera model, while online and with a gain control present.
         if (!_isOnline || !_isSP402S || _egb == null)
         {
            return;
         }

         // The 0.01 tolerance avoids rewriting an equal value: a gain of 4.0 is set to 4.5, while
         // 4.505 is left alone.
         if (Math.Abs(_egb.Gain - SP402S_TARGET_GAIN) > 0.01)
         {
            _egb.Gain = SP402S_TARGET_GAIN;
         }
      }
      
      private void CheckBWAMStatus()
      {
         bool extPower = false;
         bool fan = false;

         if (_overheatDebounce == null)
         {
            //we're going to over sample this. This will create a sense of instability, except the BeamWatchAM has insane safety.
            //so safety is paramount. Once the overheat property is set back to false(yes false) then the captury should start.
            //either thread, BeamGage UI or the capture thread will set this back to false
            _overheatDebounce = new Debouncer(_overheat, OVERHEAT_DEBOUNCE_THRESHOLD);
         }

         // The finally block publishes extPower on every exit path. On an early return before the
         // probe it is still false, so going offline or a failed power read reports external power
         // as lost.
         try
         {
            bool active;
            bool overTemp;

            // The whole probe runs under the lock so a shutter or fan command from another thread
            // cannot change the outputs between a write and its read.
            lock (_readWriteLock)
            {
               if (!_isOnline)
               {
                  return;
               }

               if (_lucamAPI == null)
               {
                  return;
               }

               // Reconfigures the GPIO lines with 0x0f on every pass before probing.
               _lucamAPI.LucamGpioConfigure(0x0f);
               _lucamAPI.LucamGpoSelect(0x0f);

               try
               { extPower = ExternalPowerIsAvailable(); }
               catch { extPower = false; }
               // Without external power, the overheat, shutter and fan states are not probed and
               // keep their last values, and the outputs are not re-synced.
               if (!extPower) { return; }

               byte status = 0;
               byte dummy;


               if (_isSP402S)
               {
                  /* This hardware does not support ExternalPower via the GPIO.
                   * Instead, the PWR port (cable to the PM/WPU) has its own voltage detection.
                   * IMO they should use the same hardware, but since it isn't I must sync the GPIO pin with this detection manualy.
                  */
                  _lucamAPI?.LucamGpioWrite(GPIO3 | GPIO4);
                  Thread.Sleep(1); //1ms wait for processes to finish
                  _lucamAPI?.LucamGpioRead(out dummy, out status);
                  // Bit 0, read after writing both GPIO3 and GPIO4, gives this model's power flag,
                  // which ExternalPowerIsAvailable returns.
                  _extSP402SPower = (status & 1) != 0;
               }

               //Over heat sensor
               _lucamAPI?.LucamGpioWrite(GPIO4);
               Thread.Sleep(1);
               _lucamAPI?.LucamGpioRead(out dummy, out status);
               overTemp = (status & 1) != 0;


               //shutter
               _lucamAPI?.LucamGpioWrite(GPIO3);
               Thread.Sleep(1);
               _lucamAPI?.LucamGpioRead(out dummy, out status);
               active = (status & 1) != 0;

               //detect fan, does not matter how long it takes
               _lucamAPI?.LucamGpioWrite(0);
               Thread.Sleep(1);

               // Rotation is checked only while the fan is commanded on; otherwise fan stays
               // false. Bit 0 is read once, then up to five more times 1 ms apart, and the fan
               // counts as spinning as soon as a read differs from the first.
               if (_fanSetOn)
               {
                  _lucamAPI?.LucamGpioRead(out dummy, out status);
                  int firstFanBit = (status & 1);

                  for (int i = 0; i < 5; i++)
                  {
                     Thread.Sleep(1);
                     _lucamAPI?.LucamGpioRead(out dummy, out status);
                     fan = (firstFanBit != (status & 1));
                     if (fan) { break; }
                  }
               }

               //leave gpio nearest desired state

               AMSync(_shutterSetOpen, _fanSetOn);
            } // lock (_readWriteLock)

            // Overheat passes through the debouncer, so a change is reported only after three
            // consecutive differing samples, about 750 ms at the default interval. Shutter and fan
            // are reported raw.
            CallAllOnChange(ref _overheat, _overheatDebounce.Debounce(overTemp),
               cb => cb.CameraThermistorTripped(this));

            CallAllOnChange(ref _shutterOpen, active,
               cb => cb.ShutterChanged(this));

            CallAllOnChange(ref _fanSpinning, fan,
               cb => cb.FanChanged(this));
         }
         finally
         {
            CallAllOnChange(ref _externalPower, extPower,
               cb => cb.ExternalPowerChanged(this));
         }
      }

      /// <summary>
      /// Stores the new value and notifies listeners only when it differs from the cached one, so a
      /// steady state raises no callbacks.
      /// </summary>
      private void CallAllOnChange(ref bool global, bool local, Action<IAMHardwareChange> callbackAction)
      {
         if (local == global)
         {
            return;
         }

         global = local;
         _beamWatchAMCallbacks.CallAll(callbackAction);
      }

      //gpio 5 and 6 are not valible on Lt425c/lt445m
      private void AMSync(bool shutterOpen, bool fanOn)
      {
         // Fan will not turn on without External power
         if (!_isOnline || !_externalPower)
         {
            return;
         }

         // The desired state is recorded only when the write goes ahead. A command issued without
         // power or while offline is dropped rather than applied later.
         _shutterSetOpen = shutterOpen;
         _fanSetOn = fanOn;

         byte gpioValue = 0;


         // Shutter maps to 0x04 and fan to 0x02.
         if (shutterOpen) { gpioValue |= 0x04; }
         if (fanOn) { gpioValue |= 0x02; }


         // The value is written, then written again with bit 0 set, then restored, pulsing GPI1.
         // For example, shutter open with fan on gives 0x06, 0x07, 0x06.
         _lucamAPI.LucamGpioWrite(gpioValue);
         _lucamAPI.LucamGpioWrite((byte)(gpioValue | GPI1)); //GPI1
         _lucamAPI.LucamGpioWrite(gpioValue);
      }

      public bool IsOnline => _isOnline;

      /// <summary>
      /// Public commands take the same lock as the poll before writing.
      /// </summary>
      public void OpenShutter()
      {
         lock (_readWriteLock)
         {
            SetShutter(true);
         }
      }

      public void CloseShutter()
      {
         lock (_readWriteLock)
         {
            SetShutter(false);
         }
      }

      private void SetShutter(bool open)
      {
         AMSync(open, _fanSetOn);
      }

      public void PowerFan()
      {
         lock (_readWriteLock)
         {
            SetFan(true);
         }
      }

      public void UnpowerFan()
      {
         lock (_readWriteLock)
         {
            SetFan(false);
         }
      }

      //gpio 5 and 6 are not valible on Lt425c/lt445m
      private void SetFan(bool on)
      {
         AMSync(_shutterSetOpen, on);
      }

      /// <summary>
      /// Returns the last polled state, not the commanded one.
      /// </summary>
      public bool IsShutterOpen()
      {
         return _shutterOpen;
      }

      public bool IsFanSpinning()
      {
         return _fanSpinning;
      }

      /// <summary>
      /// Returns the debounced value, not the latest raw sample.
      /// </summary>
      public bool IsOverheat()
      {
         return _overheat;
      }

      #region Thermistor Management

      // track state of the PM's body sensor

      private void MonitorPowerMeter()
      {
         // Only that camera model reads a power-meter thermistor. For other models _mivelinAPI
         // stays null and ReadPMThermistor keeps the temperature null.
         if (!_isSP402S)
         {
            return;
         }
         var pmtrunk = _dsTrunk.GetInterfaceX("POWERMETER_TRUNK") as ICoreLogicTrunk;
         var selector = pmtrunk.GetInterfaceX("POWERMETER_SELECT_CONNECT") as IPowerMeterSelectConnect;
         var router = new PowerMeterChangeRouter();
         router.PMChanged += PowerMeterChanged;
         selector.AddCallback(router);
         // EventRefresh triggers PowerMeterChanged immediately, so the current selection is picked
         // up without waiting for a change.
         selector.EventRefresh(router);
      }

      /// <summary>
      /// Swaps in the API of the selected meter, found under its file name in the power-meter
      /// trunk, or clears it when nothing is selected.
      /// </summary>
      private void PowerMeterChanged(object sender)
      {
         var select = sender as IPowerMeterSelectConnect;
         if (select?.SelectedPowerMeter != null)
         {
            var pmtrunk = _dsTrunk.GetInterfaceX("POWERMETER_TRUNK") as ICoreLogicTrunk;
            var currentPowermeterTrunk = pmtrunk.GetInterfaceX(select.SelectedPowerMeterInfo.FileName) as ICoreLogicTrunk;
            _mivelinAPI = currentPowermeterTrunk.GetInterfaceX("MIVELIN_COM_LM") as IMivelinComLMAPI;
         }
         else
         {
            _mivelinAPI = null;
         }
      }

      /// <summary>
      /// Runs on the polling thread on each pass. Any failure or missing reading sets the
      /// temperature to null, which makes PMThermistorAvailable false.
      /// </summary>
      private void ReadPMThermistor()
      {

         if (_mivelinAPI == null)
         {
            ThermistorTemperature = null;
            return;
         }

         try
         {
            if (_isSP402S)
            {
               int? adc = _mivelinAPI.ReadADC();
               if (adc.HasValue)
               {
                  // Maps the raw reading exponentially, so larger readings give smaller values; an
                  // ADC value of 100 gives 4600 × e^-1.2, about 1385.5.
                  ThermistorTemperature = 4600 * Math.Exp(-0.012 * adc.GetValueOrDefault());
               }
               else
               {
                  ThermistorTemperature = null;
               }
            }
            else
            {
               ThermistorTemperature = null;
            }
         }
         catch
         {
            ThermistorTemperature = null;
         }
      }

      public double? ThermistorTemperature
      {
         get
         {
            return _pmThermistorTemp;
         }
         // Raises ThermistorBodyTempChanged only when the value actually changes, including
         // changes to or from null.
         private set
         {
            if (value == _pmThermistorTemp)
            {
               return;
            }
            _pmThermistorTemp = value;
            _beamWatchAMCallbacks.CallAll(cb => cb.ThermistorBodyTempChanged(this));
         }
      }

      public bool PMThermistorAvailable => ThermistorTemperature.HasValue;

      // internal application of affirited debouching
      private class Debouncer
      {
         private readonly int _threshold;
         private int _debounceCount;
         private bool _value;

         public Debouncer(bool currentValue, int changeThreshold)
         {
            _threshold = changeThreshold;
            _value = currentValue;
         }

         /// <summary>
         /// A new value is adopted only after threshold consecutive calls disagree with the held
         /// one, and any agreeing call resets the count. With threshold 3 and false held, the
         /// inputs true, true, false, true each return false, while three trues in a row return
         /// true on the third.
         /// </summary>
         public bool Debounce(bool newValue)
         {
            if (newValue != _value)
            {
               _debounceCount += 1;
            }
            else
            {
               _debounceCount = 0;
            }

            if (_debounceCount >= _threshold)
            {
               _debounceCount = 0;
               _value = newValue;
            }

            return _value;
         }
      }
      #endregion
   }
}
