/*
 * Lists three CRC starting values; Zeros is implicitly zero, the others explicit.
 */
namespace Fenreria.Shared
{
    public enum InitialCrcValue
    {
        Zeros,
        NonZero1 = 0xffff,
        NonZero2 = 0x1D0F
    }
}
