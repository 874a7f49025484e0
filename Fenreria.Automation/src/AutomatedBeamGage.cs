/*
 * Wraps one remote beam-analysis instance for automation clients. The constructor opens a
 * BeamGageAutomation client, asks it for a named instance and keeps that handle in _clt. Every
 * result or settings property afterwards asks _clt for an interface by its AutomationInterfaces
 * key. Instance is taken from the same handle during construction. The client is owned here and
 * released in Dispose after the base class has run its own cleanup, so a caller must dispose this
 * object to close the connection.
 */
using Fenreria.Remoting;


namespace Fenreria.Automation
{
   public class AutomatedBeamGage : AutomatedBase
   {
      #region Private Fields

      /// <summary>
      /// Owned by this object: created in the constructor and disposed either there, when getting
      /// the instance fails, or in Dispose(true).
      /// </summary>
      readonly BeamGageAutomation _automationClient;

      #endregion

      /// <summary>
      /// Takes the instance name and UI flag from the injector; a null injector throws
      /// NullReferenceException before the other constructor runs.
      /// </summary>
      public AutomatedBeamGage(AutomationLabViewInjector injector)
      : this(injector.Name, injector.LaunchUI)
      {
      }

      public AutomatedBeamGage(string instanceName, bool showGUI)
      {
         _automationClient =
            new BeamGageAutomation(ConsoleChannel.Default, ChannelBuilder.Default);
         // If GetV5Instance throws, the object never finishes constructing and no caller could
         // dispose it, so the client is disposed here and the original exception is rethrown with
         // its stack intact.
         try {
            _clt = _automationClient.GetV5Instance(instanceName, showGUI);
         } catch {
            _automationClient.Dispose();
            throw;
         }
         // Instance is null if the returned object does not implement IAutomationInstance, because
         // the as cast does not throw.
         Instance = _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_INSTANCE)
            as IAutomationInstance;
      }

      protected override void Dispose(bool disposing)
      {
         base.Dispose(disposing);
         // On the finalizer path only the base cleanup runs; the owned client is disposed on the
         // explicit path alone.
         if (!disposing) {
            return;
         }

         // Remoting and socket errors during disposal are swallowed, so Dispose does not fail when
         // the remote side is already gone; any other exception still propagates.
         try {
            _automationClient?.Dispose();
         } catch (System.Runtime.Remoting.RemotingException) {
         } catch (System.Net.Sockets.SocketException) {
            // already disposed
            //   ...or the process closed itself
         }
      }

      #region Properties - Results

      /// <summary>
      /// Each property asks _clt again on every read instead of keeping a field. It yields null
      /// when the returned object is not of the expected interface type.
      /// </summary>
      public IAFrame FramePriorityFrame {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_FRAME_PRIORITY)
               as IAFrame;
         }
      }
      public IAResultsTopHat TopHatResults {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_RESULTS_TOPHAT)
               as IAResultsTopHat;
         }
      }
      public IAResults1DTopHat TopHatResults1D {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_RESULTS_1D_TOPHAT)
               as IAResults1DTopHat;
         }
      }
      public IAResultsGaussian GaussianResults {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_RESULTS_GAUSSIAN)
               as IAResultsGaussian;
         }
      }
      public IAResults1DGaussian GaussianResults1D {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_RESULTS_1D_GAUSSIAN)
               as IAResults1DGaussian;
         }
      }
      /// <summary>
      /// Partition results and custom calculation results use two separate keys, so each read goes
      /// through its own lookup.
      /// </summary>
      public IAPartitionResults PartitionResults {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_PARTITION_RESULTS)
               as IAPartitionResults;
         }
      }
      public IAResultsPositionalStability PositionalStabilityResults {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_RESULTS_POSITIONAL_STABILITY)
               as IAResultsPositionalStability;
         }
      }
      public IAResultsCustomCalculation CustomCalculationResults {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_RESULTS_CUSTOM)
               as IAResultsCustomCalculation;
         }
      }
      public IAProgrammableSettings ProgrammableSettings {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_PROGRAMMABLE_SETTINGS)
               as IAProgrammableSettings;
         }
      }

      public IAPartition Partition {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_PARTITION)
               as IAPartition;
         }
      }

      public IAResultsPowerEnergy PowerEnergyResults {
         get {
            return _clt.GetInterfaceX(
                  AutomationInterfaces.AUTOMATION_RESULTS_POWER_ENERGY)
               as IAResultsPowerEnergy;
         }
      }

      public IAResultsFrameInfo FrameInfoResults {
         get {
            return _clt.GetInterfaceX(
                  AutomationInterfaces.AUTOMATION_RESULTS_FRAME_INFO)
               as IAResultsFrameInfo;
         }
      }

      public IAResultsDivergence DivergenceResults {
         get {
            return _clt.GetInterfaceX(
                  AutomationInterfaces.AUTOMATION_RESULTS_DIVERGENCE)
               as IAResultsDivergence;
         }
      }

      public IAResultsSpatial SpatialResults {
         get {
            return _clt.GetInterfaceX(
                  AutomationInterfaces.AUTOMATION_RESULTS_SPATIAL)
               as IAResultsSpatial;
         }
      }

      #endregion
      #region Properties - AutomationBase Enhancements
      /// <summary>
      /// Interface to access the logging function.
      /// <para>Use IALogger.AddLogFile to create a log file</para>
      /// </summary>
      public IALogger Logger {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_LOGGER)
               as IALogger;
         }
      }
      /// <summary>
      /// Multitap interface
      /// </summary>
      /// <remarks>Also has settings for taps</remarks>
      public IADataSourceMultiTap MultiTap {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_MULTITAP)
               as IADataSourceMultiTap;
         }
      }
      /// <summary>
      /// Interface to query the screen position of the <c>Crosshair</c>.
      /// </summary>
      public IACrosshair Crosshair {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_CROSSHAIR)
               as IACrosshair;
         }
      }

      /// <summary>
      /// Cursor and Crosshair are looked up under different keys, even though the cursor object
      /// also offers the crosshair members.
      /// </summary>
      public IACursor Cursor {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_CURSOR)
               as IACursor;
         }
      }

      public IASmearCorrection SmearCorrection {
         get {
            return _clt.GetInterfaceX(
                  AutomationInterfaces.AUTOMATION_SMEAR_CORRECTION)
               as IASmearCorrection;
         }
      }

      public IAPowerMeter PowerMeter {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_POWERMETER)
               as IAPowerMeter;
         }
      }

      public IABeamWidthBasis BeamWidthBasis {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_BEAMWIDTH_BASIS)
               as IABeamWidthBasis;
         }
      }

      public IABeamMaker BeamMaker {
         get {
            return _clt.GetInterfaceX(AutomationInterfaces.AUTOMATION_BEAM_MAKER)
               as IABeamMaker;
         }
      }

      #endregion
   }
}
