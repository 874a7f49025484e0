/*
 * Enumerates three persister kinds, numbered explicitly from zero to two.
 */
namespace Fenreria.Shared
{
    enum TPersister
    {
        BEAMGAGE = 0,
        LBA      = 1,
        M2       = 2
    }
}
