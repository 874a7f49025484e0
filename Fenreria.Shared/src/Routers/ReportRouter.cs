/*
 * Passes report content choices on to subscribers. Each Report method takes the caller's on/off
 * value for one report section and raises the matching Change event with that same bool. The
 * sections include results, 2D and 3D beam displays, histogram, X and Y profiles, positional
 * stability, strip charts, setup, separate pages, comment, and the center and peak deltas.
 * Partitions are the exception: they go out as an object. Every method raises only its own event,
 * and nothing happens when nobody has subscribed.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Report;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class ReportRouter : SingletonRefObject, IReportChange, IServerChange, IUniqueKey
   {
      /// <summary>
      /// One event per report section, and each event carries the section's new inclusion flag as a
      /// bool.
      /// </summary>
      public event Void_Bool ReportResultsChange;
      public event Void_Bool ReportBeamDisplay2DChange;
      public event Void_Bool ReportBeamDisplay3DChange;
      public event Void_Bool ReportHistogramChange;
      public event Void_Bool ReportBeamProfileXChange;
      public event Void_Bool ReportBeamProfileYChange;
      public event Void_Bool ReportPositionalStabilityChange;
      public event Void_Bool ReportStripChartsChange;
      public event Void_Bool ReportSetupChange;
      public event Void_Bool ReportSeparatePagesChange;
      public event Void_Bool ReportCommentChange;
      /// <summary>
      /// The overall, X and Y center deltas have separate events, so setting one does not notify
      /// listeners of the other two; the same holds for the peak deltas.
      /// </summary>
      public event Void_Bool ReportCenterDeltaChange;
      public event Void_Bool ReportCenterDeltaXChange;
      public event Void_Bool ReportCenterDeltaYChange;
      public event Void_Bool ReportPeakDeltaChange;
      public event Void_Bool ReportPeakDeltaXChange;
      public event Void_Bool ReportPeakDeltaYChange;
      /// <summary>
      /// This is the only report event whose payload is an object rather than a bool.
      /// </summary>
      public event Void_Object ReportPartitionsDictChange;

      public void ReportResults(bool results) { ReportResultsChange?.Invoke(results); }
      public void ReportBeamDisplay2D(bool beamDisplay2D) { ReportBeamDisplay2DChange?.Invoke(beamDisplay2D); }
      public void ReportBeamDisplay3D(bool beamDisplay3D) { ReportBeamDisplay3DChange?.Invoke(beamDisplay3D); }
      public void ReportHistogram(bool histogram) { ReportHistogramChange?.Invoke(histogram); }
      public void ReportBeamProfileX(bool beamProfileX) { ReportBeamProfileXChange?.Invoke(beamProfileX); }
      public void ReportBeamProfileY(bool beamProfileY) { ReportBeamProfileYChange?.Invoke(beamProfileY); }
      public void ReportPositionalStability(bool positionalStability) { ReportPositionalStabilityChange?.Invoke(positionalStability); }
      public void ReportStripCharts(bool stripCharts) { ReportStripChartsChange?.Invoke(stripCharts); }
      public void ReportSetup(bool setup) { ReportSetupChange?.Invoke(setup); }
      /// <summary>
      /// The flag is forwarded as given, so this method and its event are independent of the
      /// section toggles.
      /// </summary>
      public void ReportSeparatePages(bool separatePage) { ReportSeparatePagesChange?.Invoke(separatePage); }
      public void ReportComment(bool comment) { ReportCommentChange?.Invoke(comment); }
      public void ReportCenterDelta(bool centerDelta) { ReportCenterDeltaChange?.Invoke(centerDelta); }
      public void ReportCenterDeltaX(bool centerDeltaX) { ReportCenterDeltaXChange?.Invoke(centerDeltaX); }
      public void ReportCenterDeltaY(bool centerDeltaY) { ReportCenterDeltaYChange?.Invoke(centerDeltaY); }
      public void ReportPeakDelta(bool peakDelta) { ReportPeakDeltaChange?.Invoke(peakDelta); }
      public void ReportPeakDeltaX(bool peakDeltaX) { ReportPeakDeltaXChange?.Invoke(peakDeltaX); }
      public void ReportPeakDeltaY(bool peakDeltaY) { ReportPeakDeltaYChange?.Invoke(peakDeltaY); }
      /// <summary>
      /// The argument is passed through unchanged as the event payload, so its runtime type is set
      /// by the caller.
      /// </summary>
      public void ReportPartitionsDict(object sender) { ReportPartitionsDictChange?.Invoke(sender); }

      /// <summary>
      /// A GUID made once per instance when it is created.
      /// </summary>
      public string UniqueKey { get; } = Guid.NewGuid().ToString();
   }
}
