/*
 * Describes one uint setting with its value, min-max range, increment and units, and bPresent
 * starts false.
 */
namespace Fenreria.Interfaces.RawDataSource.Config
{
    public class PropertyUintStruct
    {
        public bool bPresent;
        public uint value;
        public uint min;
        public uint max;
        public uint increment;
        public string units;
        public string unitsAbbr;
    }
}
