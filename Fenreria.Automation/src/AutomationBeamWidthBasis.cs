/*
 * Exposes the beam width basis setting to automation clients by translating between the automation
 * enum and the core enum. The choice is stored as a programmable setting in the result engine. The
 * constructor resolves the result engine, builds two mirror lookup tables and writes D4Sigma as
 * the starting basis, which already goes through the lazily resolved settings manager. Reads fetch
 * the BEAM_WIDTH_BASIS settings and translate the stored BEAM_WIDTH_TYPE back; writes pass a
 * one-entry dictionary to AddSettings under the same group name.
 */
using System;
using System.Collections.Generic;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;


namespace Fenreria.Automation
{
   public class AutomationBeamWidthBasis : SingletonRefObject, IABeamWidthBasis
   {
      /// <exception cref="ArgumentNullException">coreTrunk is null.</exception>
      /// <exception cref="AutomationCoreCorruptionException">
      /// coreTrunk does not supports "RESULT_ENGINE_TRUNK" service.
      /// </exception> 
      public AutomationBeamWidthBasis(ISupportGetInterfaceX coreTrunk)
      {
         if (null == coreTrunk) {
            throw new ArgumentNullException("coreTrunk");
         }
         // A trunk that returns null or an object of another type for the result engine leads to
         // AutomationCoreCorruptionException.
         _resultEngine = coreTrunk.GetInterfaceX(
               nameof(ResultEngineInterfaces.RESULT_ENGINE))
            as ISupportGetInterfaceX;
         if (null == _resultEngine) {
            throw new
               AutomationCoreCorruptionException(
                  nameof(ResultEngineInterfaces.RESULT_ENGINE));
         }

         // Automation names and core types are not spelled alike (for example, EPSA maps to SAProg
         // and KnifeEdge_ISO to KnifeEdge1684), so the mapping is written out. Both tables hold
         // the same nine pairs in opposite directions, and a new basis must be added to both, or
         // one direction throws KeyNotFoundException.
         _aBeamWidthToCoreBeamWidth = new Dictionary<ABeamWidthBasisNames, BeamWidthBasisType>() {
            { ABeamWidthBasisNames.D4Sigma,        BeamWidthBasisType.D4Sigma },
            { ABeamWidthBasisNames.EPSA,           BeamWidthBasisType.SAProg },
            { ABeamWidthBasisNames.EPSS_95_4,      BeamWidthBasisType.EPSS954 },
            { ABeamWidthBasisNames.KnifeEdge_10_90,BeamWidthBasisType.KnifeEdge1090 },
            { ABeamWidthBasisNames.KnifeEdge_ISO,  BeamWidthBasisType.KnifeEdge1684 },
            { ABeamWidthBasisNames.KnifeEdge_Prog, BeamWidthBasisType.KnifeEdgeProg },
            { ABeamWidthBasisNames.MovingSlit,     BeamWidthBasisType.MovingSlit},
            { ABeamWidthBasisNames.PercentEnergy,  BeamWidthBasisType.PercentEnergy },
            { ABeamWidthBasisNames.PercentPeak,    BeamWidthBasisType.PercentPeak }
         };
         _coreBeamWidthToABeamWidth = new Dictionary<BeamWidthBasisType, ABeamWidthBasisNames>() {
            { BeamWidthBasisType.D4Sigma,       ABeamWidthBasisNames.D4Sigma},
            { BeamWidthBasisType.SAProg,          ABeamWidthBasisNames.EPSA},
            { BeamWidthBasisType.EPSS954,     ABeamWidthBasisNames.EPSS_95_4},
            { BeamWidthBasisType.KnifeEdge1090,ABeamWidthBasisNames.KnifeEdge_10_90},
            { BeamWidthBasisType.KnifeEdge1684, ABeamWidthBasisNames.KnifeEdge_ISO},
            { BeamWidthBasisType.KnifeEdgeProg,ABeamWidthBasisNames.KnifeEdge_Prog},
            { BeamWidthBasisType.MovingSlit,    ABeamWidthBasisNames.MovingSlit},
            { BeamWidthBasisType.PercentEnergy, ABeamWidthBasisNames.PercentEnergy},
            { BeamWidthBasisType.PercentPeak,   ABeamWidthBasisNames.PercentPeak}
         };

         // Setting the default goes through the property setter, so construction also fails with
         // AutomationCoreCorruptionException when the result settings manager cannot be resolved.
         BeamWidthBasis = ABeamWidthBasisNames.D4Sigma;
      }

      #region Interface IABeamWidthBasis
      public ABeamWidthBasisNames BeamWidthBasis {
         get {
            // The settings object is cast directly, so a non-dictionary value throws
            // InvalidCastException. A missing BEAM_WIDTH_TYPE entry, or a core type absent from
            // the table, throws KeyNotFoundException.
            var b = (IDictionary<string, object>)Manager.GetSettings("BEAM_WIDTH_BASIS");
            return _coreBeamWidthToABeamWidth[(BeamWidthBasisType)(b["BEAM_WIDTH_TYPE"])];
         }
         set {
            var p = new PersistentStateDictionary();
            p["BEAM_WIDTH_TYPE"] = _aBeamWidthToCoreBeamWidth[value];
            Manager.AddSettings("BEAM_WIDTH_BASIS", p);
         }
      }
      #endregion

      /// <summary>
      /// Resolved on first use and cached; a failed lookup leaves the field null, so the next
      /// access tries again before throwing.
      /// </summary>
      private IManageProgrammableSettings Manager {
         get {
            if (null != _manager) {
               return _manager;
            }
            _manager = _resultEngine.GetInterfaceX(
                  ResultEngineInterfaces.RESULT_SETTINGS.ToString())
               as IManageProgrammableSettings;
            if (null != _manager) {
               return _manager;
            }
            throw new
               AutomationCoreCorruptionException(
                  ResultEngineInterfaces.RESULT_SETTINGS.ToString());
         }
      }
      private ISupportGetInterfaceX _resultEngine;
      private Dictionary<ABeamWidthBasisNames, BeamWidthBasisType>
         _aBeamWidthToCoreBeamWidth;
      private Dictionary<BeamWidthBasisType, ABeamWidthBasisNames>
         _coreBeamWidthToABeamWidth;
      private IManageProgrammableSettings _manager;
   }
}
