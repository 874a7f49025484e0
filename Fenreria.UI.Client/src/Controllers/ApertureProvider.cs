/*
 * Resolves the auto and manual aperture interfaces of one partition from the result engine. The
 * engine handle is fetched once in the constructor. Each getter looks the partition up by name,
 * then asks the engine for the interface registered under a key made of the aperture kind, a dot
 * and the partition's Id.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using IAutoAperture = Fenreria.Interfaces.ResultEngine.IAutoAperture;

namespace Fenreria.UI.Client.Controllers
{
  public class ApertureProvider : IApertureProvider
  {
    private readonly IPartitionsController _partitionController;
    private readonly ISupportGetInterfaceX _resultEngine;

    public ApertureProvider(ITrunkFactory trunkFactory, IPartitionsController partitionController)
    {
      _resultEngine = trunkFactory.GetSupportInterface(CoreLogicType.ResultEngine);
      _partitionController = partitionController;
    }

    public IAutoAperture GetAutoAperture(string partitionName = null)
    {
      // A null name falls back to the full-frame partition; an unknown name makes the method
      // return null rather than throw.
      var partName = partitionName ?? "Full Frame";
      var partition = _partitionController.GetPartitionByName(partName);
      if (partition == null)
        return null;

      return _resultEngine.GetInterface<IAutoAperture>(ResultEngineInterfaces.AUTO_APERTURE.ToString() + "." + partition.Id);
    }

    public IManualAperture GetManualAperture(string partitionName = null)
    {
      var partName = partitionName ?? "Full Frame";
      var partition = _partitionController.GetPartitionByName(partName);
      if (partition == null)
        return null;

      return _resultEngine.GetInterface<IManualAperture>(ResultEngineInterfaces.MANUAL_APERTURE + "." + partition.Id);
    }
  }
}
