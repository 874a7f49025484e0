using System;

using EvsaLix.Results;
using EvsaLix.Configuration;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

using BG.Interfaces;
using BG.ResultEngine;

namespace ResultsLib.HistogramResult
{
  /// <summary>
  /// Result to return a histogram of the beam profile.
  /// </summary>
  public class HistogramResult : Calculation, IProgrammableCalculation
    , IPersistent
  {
    public HistogramResult()
    {
      _settingsChangeRouter = new BGProgrammableCalculationChangeRouter();
      _histogram = new Histogram();
      Name = BGProgrammableCalculationNames.HISTOGRAM.ToString();

      _hist = AddResult( "Histogram", ResultType.Histogram );
      // The result is produced but hidden.
      _hist.Hide();

      // Default of 128 bins per bucket, used until the settings manager supplies a value or when
      // the incoming settings lack one.
      _histogram.BinsPerBucket = 128;

      _settingsChangeRouter.HistogramBinningChange += HistogramBinningChanged;
    }

    #region private:
    private IResult _hist;
    private IManageProgrammableSettings _settingsManager;
    private BGProgrammableCalculationChangeRouter _settingsChangeRouter;
    #region calculation-specific variables
    private Histogram _histogram;
    #endregion
    #endregion

    #region HistogramResult
    void HistogramBinningChanged( object sender )
    {
      IManageProgrammableSettings manager = sender as IManageProgrammableSettings;

      if ( manager == null )
      {
        throw new System.InvalidOperationException( "Expecting a ProgrammableSettingsManager here" );
      }

      SetProgrammableSettings( manager.GetSettings( BGProgrammableCalculationNames.HISTOGRAM.ToString() ) );

      // Marks the result stale so it is recalculated with the new bin count.
      _upToDate = false;
    }
    #endregion

    #region Calculation Implementation
    /// <summary>
    /// Calculates the histogram of the lines received with ReceiveData.
    /// </summary>
    public override void Calculate()
    {
      // With no lines received the result is cleared to null rather than left holding the previous
      // frame's histogram.
      if ( _lines == null )
      {
        _hist.OValue = null;
        return;
      }

      _histogram.Set( _lines );
      _hist.OValue = _histogram;
    }
    #endregion

    #region ICalculation Implementation
    /// <summary>
    /// ReceiveData function receives the information required to perform the calculation.
    /// </summary>
    /// <param name="frame">Current frame.  This should be passed from caller.</param>
    /// <param name="lines">Readonly collection of the lines in this frame.  This must be passed from caller.</param>
    public override void ReceiveData( IFrame frame, ILineCollection lines )
    {
      // The histogram is prepared for this frame before the base class stores the lines that
      // Calculate later reads.
      _histogram.InitForLines( frame );

      base.ReceiveData( frame, lines );
    }
    #endregion

    #region IProgrammableCalculation Implementation
    /// <summary>
    /// Sets the programmable settings for the HistogramResult calculation.
    /// </summary>
    /// <param name="nodes">Nodes of programmable settings.</param>
    public void SetProgrammableSettings( IPersistentStateDictionary nodes )
    {
      // Missing count: the current value is published back instead. The change handler is detached
      // around AddSettings so that publishing does not re-enter this method through
      // HistogramBinningChanged.
      if ( !nodes.ContainsKey( HistorgramSettings.BINNING.ToString() ) == true )
      {
        _settingsChangeRouter.HistogramBinningChange -= HistogramBinningChanged;
        _settingsManager.AddSettings( BGProgrammableCalculationNames.HISTOGRAM.ToString(), GetProgrammableSettings() );
        _settingsChangeRouter.HistogramBinningChange += HistogramBinningChanged;
        return;
      }

      // The stored value is assumed to be an int; a value of another type makes this cast throw.
      int number = (int)nodes[HistorgramSettings.BINNING.ToString()];

      //Update the histogram with the bin number
      if ( _histogram.BinsPerBucket != number )
      {
        _histogram.BinsPerBucket = number;
      }

      //If the update was not successful, the settings must be rejected and the current settings restored to the Programmable settings manager
      if ( _histogram.BinsPerBucket != number )
      {
        // Unlike the missing-key path, the handler stays attached here, so this republish may
        // raise another binning change that reads back the value just stored.
        _settingsManager.AddSettings( BGProgrammableCalculationNames.HISTOGRAM.ToString(), GetProgrammableSettings() );
      }
    }

    /// <summary>
    /// Returns a dictionary of the state settings for the HistogramResult calculation.
    /// </summary>
    public IPersistentStateDictionary GetProgrammableSettings()
    {
      IPersistentStateDictionary node = new PersistentStateDictionary();

      node[HistorgramSettings.BINNING.ToString()] = _histogram.BinsPerBucket;

      return node;
    }

    /// <summary>
    /// Initializes dependent results for the HistogramResult calculation.
    /// </summary>
    public override void InitializeDependentResults()
    {
      _settingsManager = _engine.GetInterfaceX( ResultEngineInterfaces.RESULT_SETTINGS.ToString() ) as IManageProgrammableSettings;

      if ( _settingsManager == null )
      {
        throw new System.InvalidOperationException( Name + " calculation is unable to find the result settings" );
      }

      //Add the callback for settings changed, and refresh the settings to be sure they were passed
      ISupportServerChange serverChange = _settingsManager;

      bool callbackAdded = serverChange.AddCallback( _settingsChangeRouter );

      if ( callbackAdded == false )
      {
        throw new System.InvalidOperationException( Name + " calculation failed to register for settings change events" );
      }

      // EventRefresh pushes the current settings through the router right after registering, so
      // the bin count is applied before the first frame even if no change event ever fires.
      serverChange.EventRefresh( _settingsChangeRouter );
    }
    #endregion

    #region IDisposable Implementation
    /// <summary>
    /// Removes the settings change callback and disposes the calculation.
    /// </summary>
    public override void Dispose()
    {
      //Remove the callback since disposing the settings manager will trigger a settings changed
      _settingsManager.RemoveCallback( _settingsChangeRouter );

      base.Dispose();
    }
    #endregion
  }
}
