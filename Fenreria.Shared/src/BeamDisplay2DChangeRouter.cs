/*
 * Relays 2D beam display changes to subscribers by raising the matching event with the caller's
 * sender. These changes are the palette, the image and the two profile toggles. Unlike the routers
 * that take a name, it has no constructor argument and no ClientName, and its only state is the
 * per-instance key.
 */
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class  BeamDisplay2DChangeRouter : SingletonRefObject, IBeamDisplay2DChange, IServerChange, IUniqueKey
    {
        /// <summary>
        /// Set once when the instance is created and read-only afterwards, so the key stays the
        /// same for the router's lifetime.
        /// </summary>
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void PaletteChanged(object sender)
        {
            PaletteChange?.Invoke(sender);
        }

        public void ImageChanged(object sender)
        {
            ImageChange?.Invoke(sender);
        }

        public void ShowDisplayProfilesChanged(object sender)
        {
            ShowDisplayProfilesChange?.Invoke(sender);
        }

        public void ShowReferenceProfilesChanged(object sender)
        {
            ShowReferenceProfilesChange?.Invoke(sender);
        }

        public event Void_Object PaletteChange;
        public event Void_Object ImageChange;
        public event Void_Object ShowDisplayProfilesChange;
        public event Void_Object ShowReferenceProfilesChange;
    }
}
