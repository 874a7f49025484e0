/*
 * Holds the constant name of the full-frame partition.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public static class PartitionNames
    {
        public const string FULL_FRAME_NAME = "Full Frame";    
    }
}
