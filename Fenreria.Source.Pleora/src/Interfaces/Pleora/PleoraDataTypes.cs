/*
 * Bit-field constants that are ORed together into 32-bit pixel format codes. Each
 * PleoraPixelFormat value is built from the MONO flag, one bits-per-pixel field and one bit-count
 * field.
 */
namespace Fenreria.Interfaces.Pleora
{
    public class PleoraBitEncodingCodes
    {
        public const uint MONO = 0x01000000;
        public const uint BPP8 = 0x00080000;
        public const uint BPP16 = 0x00100000;

        public const uint BITCOUNT8 = 0x00000001;
        public const uint BITCOUNT10 = 0x00000003;
        public const uint BITCOUNT12 = 0x00000005;
        public const uint BITCOUNT14 = 0x00000025;
        public const uint BITCOUNT16 = 0x00000007;
    }

    public class PleoraPixelFormat
    {
        /// <summary>
        /// Example: Mono8 = 0x01000000 | 0x00080000 | 0x00000001 = 0x01080001. Mono12 uses BPP16
        /// instead and gives 0x01100005. The fields do not overlap, so OR and sum agree.
        /// </summary>
        public const uint Mono8 = PleoraBitEncodingCodes.MONO | PleoraBitEncodingCodes.BPP8 | PleoraBitEncodingCodes.BITCOUNT8;
        public const uint Mono10 = PleoraBitEncodingCodes.MONO | PleoraBitEncodingCodes.BPP16 | PleoraBitEncodingCodes.BITCOUNT10;
        public const uint Mono12 = PleoraBitEncodingCodes.MONO | PleoraBitEncodingCodes.BPP16 | PleoraBitEncodingCodes.BITCOUNT12;
        public const uint Mono14 = PleoraBitEncodingCodes.MONO | PleoraBitEncodingCodes.BPP16 | PleoraBitEncodingCodes.BITCOUNT14;
        public const uint Mono16 = PleoraBitEncodingCodes.MONO | PleoraBitEncodingCodes.BPP16 | PleoraBitEncodingCodes.BITCOUNT16;
    }
}
