/*
 * Keeps the camera on one fixed binned frame format. Whenever the raw data source reports it has
 * come online, the current format name is compared with the constant, and if it differs the format
 * is set by name. Each outcome is logged. Dispose detaches the online listener.
 */
using System;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.QuabevelCamera
{
   public class AMROIControl : IDisposable
   {
      ICoreLogicTrunk _dsTrunk;
      IRawDataSourceAM _rawDataSourceAM;
      RawDataSourceRouter _router;
      private IAppLogger _logger;

      // original format: "2048,320,520,584,1"
      // resized and binned to (LT-425m's max size) 2048,1088,104,584,2,Binning
      private const string LT_225_FORMAT = "2048,1088,104,584,2,Binning";

      /// <summary>
      /// The raw data source is required, since the router is registered on it directly.
      /// </summary>
      public AMROIControl(ICoreLogicTrunk dsTrunk)
      {
         _dsTrunk = dsTrunk;
         _rawDataSourceAM = dsTrunk?.GetInterface<IRawDataSourceAM>("RAW_DATA_SOURCE");

         _router = new RawDataSourceRouter("AMHardwareControl");
         _router.CameraOnlineChange += _router_CameraOnlineChange;
         _rawDataSourceAM.AddCallback(_router);
         _logger = dsTrunk.GetInterfaceX("IAppLogger") as IAppLogger;
      }

      private void _router_CameraOnlineChange(object sender)
      {
         // Offline notifications are ignored. An already matching format is left untouched but
         // still logged.
         if (sender is IRawDataSourceAM ds && ds.IsOnline)
         {
            if (ds.CurrentFrameFormatName != LT_225_FORMAT)
            {
               _logger.Information($"SP402S Preparing to set {nameof(LT_225_FORMAT)}. Previous format is {ds.CurrentFrameFormatName}");
               bool success = ds.SetFrameFormatByName(LT_225_FORMAT);
               if (success)
               {
                  _logger.Information($"SP402S Succeeded in setting {nameof(LT_225_FORMAT)}. Current format is {ds.CurrentFrameFormatName}");
               }
               else
               {
                  _logger.Warning($"SP402S Failed to set {nameof(LT_225_FORMAT)}. Current format is {ds.CurrentFrameFormatName}");
               }
            }
            else
            {
               _logger.Information($"SP402S format already set to {nameof(LT_225_FORMAT)}. Format is {ds.CurrentFrameFormatName}");
            }
         }

      }

      /// <summary>
      /// Unregisters the router so the source stops calling back after disposal.
      /// </summary>
      public void Dispose()
      {
         _rawDataSourceAM?.RemoveCallback(_router);
      }
   }
}
