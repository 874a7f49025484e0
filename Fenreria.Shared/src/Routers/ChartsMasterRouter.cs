/*
 * Passes chart-master notifications on to subscribers. The sample-size enable flag and the
 * reset-on-start flag go out as bools, the sample size goes out as an int, and a reset goes out as
 * a signal with no payload. Each method raises only its own event.
 */
using System;

using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class ChartsMasterRouter : IChartsMasterChange, IServerChange, IUniqueKey
   {
      public event Void_Bool EnableSampleSizeChange;
      public event Void_Void ResetFiredChange;
      public event Void_Bool ResetOnStartChange;
      public event Void_Int SampleSizeChange;

      /// <summary>
      /// Set when the field is initialised, so each router has its own GUID string.
      /// </summary>
      private readonly string _uniqueKey = Guid.NewGuid().ToString();

       public void EnableSampleSizeChanged(bool enableSampleSize)
       {
          if (EnableSampleSizeChange != null)
             EnableSampleSizeChange(enableSampleSize);
       }

       public void ResetFired()
       {
          // A reset carries no data, so handlers must react to the call itself.
          if (ResetFiredChange != null)
             ResetFiredChange();
       }

       public void ResetOnStartChanged(bool resetOnStart)
       {
          if (ResetOnStartChange != null)
             ResetOnStartChange(resetOnStart);
       }

       public void SampleSizeChanged(int sampleSize)
       {
          if (SampleSizeChange != null)
             SampleSizeChange(sampleSize);
       }

       #region IUniqueKey Members

       public string UniqueKey => _uniqueKey;

       #endregion
   }
}
