/*
 * Builds the list of Vimba data sources from the API's camera list. It keeps only entries whose
 * first item contains the model string checked below and describes each with
 * KnownDataSources.SP504S. The second item is cut to its last five characters, so an item shorter
 * than five characters throws ArgumentOutOfRangeException; cameras of other models are left out.
 */
using System.Collections.Generic;

using EvsaLix.Diagnostics;

using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Vimba;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Vimba;

public class VimbaRawDataSourceEnumerator : SingletonRefObject, IRawDataSourceEnumerator
{
    private readonly IVimbaAPI _vimbaAPI;
    private IAppLogger _logger;

    public VimbaRawDataSourceEnumerator(ICoreLogicTrunk trunk)
    {
        _vimbaAPI = trunk.GetInterfaceX(VimbaInterfaces.API.ToString()) as IVimbaAPI;
        _logger = trunk.GetInterfaceX("IAppLogger") as IAppLogger;
    }

    public IList<IDSInfo> EnumerateDataSources()
    {
        IList<IDSInfo> result = new List<IDSInfo>();
        foreach (var cameraInfo in _vimbaAPI.CameraList)
        {
            // No other vimba cameras supported at this time.
            if (cameraInfo.Item1.Contains("GT5120"))
                result.Add(KnownDataSources.SP504S(cameraInfo.Item1, cameraInfo.Item2[^5..], cameraInfo.Item3)); 
        }
        return result;
    }
}
