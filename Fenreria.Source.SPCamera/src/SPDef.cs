/*
 * Holds two integer constants: a keyword count and a license offset.
 */
namespace Fenreria.Source.SPCamera
{
    public static class SPDef
    {
        #region VIDEO_DEV Members
        public const int NUM_KEYWORDS = 8;

        public const int LICENSE_OFFSET = 0;
        #endregion VIDEO_DEV Members

    }
}
