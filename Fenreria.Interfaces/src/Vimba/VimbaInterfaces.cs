/*
 * Names six Vimba interfaces, valued 0 to 5 in declaration order from API to ACQUISITION.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Vimba
{
    public enum VimbaInterfaces
    {
        API,
        ACCESS,
        RAWDATASOURCE,
        DEVICE_ENUMERATOR,
        FRAMESETTER,
        ACQUISITION        
    }
}
