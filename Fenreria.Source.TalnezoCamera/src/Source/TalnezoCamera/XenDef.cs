/*
 * Holds two const integers; because they are const, their values are copied into every caller at
 * compile time.
 */
namespace Fenreria.Source.TalnezoCamera
{
    public static class XenDef
    {
        public const int NUM_KEYWORDS = 8;
        public const int LICENSE_OFFSET = 0;
    }
}
