/*
 * Builds the beam-profile part of the application on top of the host trunk it is given. The
 * constructor takes the display trunk from the host, wraps the host in a new profile trunk that
 * also holds the display trunk, and publishes the profile trunk in the shared interface
 * dictionary. LoadGUIElements then loads the UI library with that trunk, so it must run after
 * construction. GetInterfaceX answers lookups from the dictionary, and GetState and SetState pass
 * persisted state through the profile trunk.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.BeamProfile;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamProfile.Manager{
   public class BeamProfileManager : MVCManager, IPersistent{
      ICoreLogicTrunk _beamProfileTrunk;

      public BeamProfileManager(ICoreLogicTrunk beamGage){ 
         if(beamGage == null)	                                       // Test for null
            throw new ArgumentNullException("beamGage");

         // Stops construction here, so a profile trunk is never built without a display trunk to
         // give it.
         ICoreLogicTrunk beamDisplayTrunk = beamGage.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_TRUNK.ToString()) as ICoreLogicTrunk;
         if(beamDisplayTrunk == null)
            throw new InvalidOperationException("BeamProfileManager was unable to get the BeamDisplayTrunk from BeamGage");

         _beamProfileTrunk = new BeamProfileCoreLogicTrunk(beamGage);	   // Create core logic trunk and hand over the application's trunk so that our core logic can use it.
         // The new trunk gets its own entry for the display trunk, under the same key the host
         // uses.
         _beamProfileTrunk.AddInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_TRUNK.ToString(), beamDisplayTrunk);
         _supportInterfaceDict.Add(BeamProfileInterfaces.BEAM_PROFILE_TRUNK.ToString(), _beamProfileTrunk);
      }
       
      public override void LoadGUIElements(){
         string pathToUIDll = SourcePath + "/Fenreria.BeamProfile.UI.dll";
         IAbstractGUI abstractGUI = LoadAbstractGUI(pathToUIDll, BeamProfileInterfaces.BEAM_PROFILE_UI.ToString(), _beamProfileTrunk);
         _supportInterfaceDict.Add(BeamProfileInterfaces.BEAM_PROFILE_UI.ToString(), abstractGUI);
         // The GUI is registered in two places: outward through GetInterfaceX, and on the trunk
         // where the profile core logic can look it up.
         _beamProfileTrunk.AddInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_UI.ToString(), abstractGUI);
      }

      public override object GetInterfaceX(String interfaceX){
         // Upper-casing makes lookups ignore case for keys stored in upper case, and a null name
         // throws here.
         interfaceX = interfaceX.ToUpper();

         if(_supportInterfaceDict.ContainsKey(interfaceX))
            return _supportInterfaceDict[interfaceX];

         return null;
      }
      #region IPersistent Members
      public IPersistentStateDictionary GetState(){
         IPersistentStateDictionary state = new PersistentStateDictionary();
         // Assumes the trunk entry exists and implements IPersistent, and nests its state under
         // the trunk key.
         IPersistent beamProfileState = _supportInterfaceDict[BeamProfileInterfaces.BEAM_PROFILE_TRUNK.ToString()] as IPersistent;
         state.Add(BeamProfileInterfaces.BEAM_PROFILE_TRUNK.ToString(), beamProfileState.GetState());
         return state;
      }

      public void SetState(IPersistentStateDictionary nodes){
         IPersistent beamProfileTrunk = _supportInterfaceDict[BeamProfileInterfaces.BEAM_PROFILE_TRUNK.ToString()] as IPersistent;
         if(beamProfileTrunk == null)
            return;

         if(nodes.ContainsKey(BeamProfileInterfaces.BEAM_PROFILE_TRUNK.ToString())){
            try{
               beamProfileTrunk.SetState(nodes[BeamProfileInterfaces.BEAM_PROFILE_TRUNK.ToString()] as IPersistentStateDictionary);
            }
            catch{
            }
         }

         // State stored under this literal key is applied as well, after the enum key's state, so
         // it takes effect last when both exist. Errors from either apply are ignored.
         if(nodes.ContainsKey("BEAMPROFILE_TRUNK")){
            try{
               beamProfileTrunk.SetState(nodes["BEAMPROFILE_TRUNK"] as IPersistentStateDictionary);
            }
            catch{
            }
         }
      }
      #endregion
   }
}
