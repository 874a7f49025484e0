/*
 * Relays beam detection changes by raising BeamDetectionChanged with the caller's sender, and the
 * null-conditional call skips this when nobody subscribes; UniqueKey is a GUID drawn once per
 * instance.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;

namespace Fenreria.Shared
{
    public class UltracalBeamDetectionRouter : TreePattern.SingletonRefObject, IUltracalBeamDetection
        {
            public void BeamDetectionChange(object sender)
            {
                BeamDetectionChanged?.Invoke(sender);
            }

            public event Void_Object BeamDetectionChanged;
            public string UniqueKey { get; } = Guid.NewGuid().ToString();
        }
}
