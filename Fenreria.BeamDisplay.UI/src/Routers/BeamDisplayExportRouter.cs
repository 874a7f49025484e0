/*
 * Relays requests for 2D or 3D export images to whoever subscribes to the matching event. Each
 * event is raised synchronously on the caller's thread.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.BeamDisplay.UI.Routers
{
    public class BeamDisplayExportRouter : IBeamDisplayExportChange
    {
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void Get2DExportImage(object sender)
        {
            // If there are no subscribers, the request is silently dropped. The null-conditional
            // invoke avoids a null reference.
            Get2DExportImg?.Invoke(sender);
        }
        public void Get3DExportImage(object sender)
        {
            Get3DExportImg?.Invoke(sender);
        }

        public event Void_Object Get2DExportImg;
        public event Void_Object Get3DExportImg;
    }
}
