/*
 * Forwards each IBeamDisplay3DChange callback to the matching event and passes the sender through
 * unchanged. A callback whose event has no subscriber is dropped.
 */
using System;

using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay.UI.Routers
{
	/// <summary>
	/// BeamDisplay3DChangeRouter routes the change calls from the 
	/// IBeamDisplay3DChange interface to the Event mechanism.
	/// </summary>
	public class BeamDisplay3DChangeRouter : 
		SingletonRefObject, 
		IBeamDisplay3DChange
	{
		public BeamDisplay3DChangeRouter():base(){}

		#region IBeamDisplay3DChange implementation

        public void MeshChanged(object sender) 
        { 
            // The null test skips raising when nothing is subscribed. The ribbon bar hooks every
            // event except MeshChange.
            if (MeshChange != null) MeshChange(sender); 
        }

        public void ResolutionChanged(object sender) 
        { 
            if (ResolutionChange != null) ResolutionChange(sender); 
        }

        public void Show2DElementsChanged(object sender) 
        { 
            if (Show2DElementsChange != null) Show2DElementsChange(sender); 
        }

        public void ShowBackplanesChanged(object sender) 
        { 
            if (ShowBackplanesChange != null) ShowBackplanesChange(sender);
        }


        public event Void_Object MeshChange;
        public event Void_Object ResolutionChange;
        public event Void_Object Show2DElementsChange;
        public event Void_Object ShowBackplanesChange;

		#endregion

		#region IUniqueKey implementation
		/// <summary>
		/// Set once per instance, so the key stays stable for the router's lifetime.
		/// </summary>
		private readonly string _uniqueKey = Guid.NewGuid().ToString();
		public string UniqueKey
		{
			get
			{
				return _uniqueKey;
			}
		}
		#endregion
	}
}
