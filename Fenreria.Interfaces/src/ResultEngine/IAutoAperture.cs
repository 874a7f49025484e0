/*
 * Extends IManualAperture with one settable beam-width multiplier. Its other bases, ILimit and
 * IReceiveFrames, already come with IManualAperture.
 */
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSource;
using EvsaLix.Extensions;
using EvsaLix.Results;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IAutoAperture : IManualAperture, ILimit, IReceiveFrames
    {
        double BeamWidthMultiplier { get; set; }

    }

}
