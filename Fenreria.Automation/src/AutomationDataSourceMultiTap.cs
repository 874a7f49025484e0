/*
 * Tracks whether the currently selected data source supports multi-tap and lets automation clients
 * switch it. The constructor resolves the data source trunk and its source selection service and
 * registers a change router. Each data source change re-resolves the source's multi-tap object.
 * When that object accepts server change callbacks, a second router is registered whose callbacks
 * keep MultiTapEnabled and MultiTap in step.
 */
using System.Windows.Threading;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared.Routers;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.Automation
{
   public class AutomationDataSourceMultiTap : SingletonRefObject,
      IADataSourceMultiTap
   {
      public AutomationDataSourceMultiTap(ISupportGetInterfaceX trunk)
      {
         // Both lookups are required; either one missing makes construction fail with
         // AutomationCoreCorruptionException.
         var dsTrunk = trunk.GetInterfaceX("DATA_SOURCE_TRUNK") 
            as ISupportGetInterfaceX;
         if (null == dsTrunk) {
            throw new
               AutomationCoreCorruptionException(
                  "DATA_SOURCE_TRUNK");
         }
         _ssc = dsTrunk.GetInterfaceX(
            "SOURCE_SELECT_CONNECT")
            as ISourceSelectConnect;
         if (null == _ssc) {
            throw new
               AutomationCoreCorruptionException(
               "SOURCE_SELECT_CONNECT");
         }
         var r = new DataSourceChangeRouter();
         r.DSChanged += DataSourceChanged;
         _ssc.AddCallback(r);
         // EventRefresh is called right after AddCallback on the same router, the same order used
         // for the multi-tap router below.
         _ssc.EventRefresh(r);
      }

      void DataSourceChanged(object sender)
      {
         // Cleared first so that, if the lookup throws, no object from the previous source
         // remains.
         _multiTap = null;
         _multiTap = _ssc.RawDataSourceTrunk.GetInterfaceX("MULTITAP")
            as IMultiTap;
         // A source without a multi-tap object is reported as unsupported, while MultiTapEnabled
         // keeps its previous value.
         if (null == _multiTap) {
            MultiTapSupported = false;
            return;
         }
         MultiTapSupported = _multiTap.MultiTapSupported;
         // Only a multi-tap object that also supports server changes updates the enabled and
         // multi-tap state. Otherwise MultiTapEnabled keeps its last value, and writes through
         // MultiTap are ignored until it is true.
         var s = _multiTap as ISupportServerChange;
         if (null != s) {
            var r = new MultiTapRouter("AutomationDataSourceMultiTap");
            r.MultiTapEnabledChange += MultiTapEnabledChanged;
            r.MultiTapChange += MultiTapChanged;
            s.AddCallback(r);
            s.EventRefresh(r);
         }
      }
      public bool MultiTapSupported { get; private set; }
      public bool MultiTapEnabled { get; private set; }
      /// <summary>
      /// When unsupported, reads return false without touching _multiTap, which may be null then;
      /// writes are dropped silently unless both flags are true.
      /// </summary>
      public bool MultiTap {
         get {
            if (!MultiTapSupported) {
               return false;
            }
            return _multiTap.MultiTap;
         }
         set {
            if (MultiTapSupported && MultiTapEnabled) {
               _multiTap.MultiTap = value;
            }
         }
      }

      void MultiTapEnabledChanged(object sender)
      {
         var m = sender as IMultiTap;
         if (null == m) {
            return;
         }
         MultiTapEnabled = m.MultiTapEnabled;
      }

      void MultiTapChanged(object sender)
      {
         var m = sender as IMultiTap;
         if (null == m) {
            return;
         }
         // Goes through the MultiTap setter, so the value is written back to the multi-tap object
         // only when it is supported and enabled.
         MultiTap = m.MultiTap;
      }

      readonly ISourceSelectConnect _ssc;
      IMultiTap _multiTap;
   }
}
