/*
 * Describes one ushort setting with its value, min-max range, increment and units, and bPresent
 * starts false.
 */
namespace Fenreria.Interfaces.RawDataSource.Config
{
    public class PropertyUshortStruct
    {
        public bool bPresent;
        public ushort value;
        public ushort min;
        public ushort max;
        public ushort increment;
        public string units;
        public string unitsAbbr;
    }
}
