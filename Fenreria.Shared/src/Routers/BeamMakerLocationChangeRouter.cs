/*
 * Forwards a beam maker location change by raising BeamMakerLocationChange with the caller's
 * sender, and gives each router instance its own random key.
 */
using Fenreria.TreePattern.Interfaces;
using System;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;

namespace Fenreria.Shared.Routers
{
    public enum BeamMakerLocationChangeRouterNames
    {
        BeamMakerLocationChanged
    }

    public class BeamMakerLocationChangeRouter : IBeamMakerLocationChange, IServerChange, IUniqueKey
    {
        public void BeamMakerLocationChanged(object sender)
        {
            // With no subscribers the event is null, so the null-conditional call does nothing
            // instead of throwing.
            BeamMakerLocationChange?.Invoke(sender);
        }

        public event Void_Object BeamMakerLocationChange;
        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
