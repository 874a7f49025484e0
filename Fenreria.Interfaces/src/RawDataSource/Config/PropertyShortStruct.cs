/*
 * Describes one short setting with its value, min-max range, increment and units, and bPresent
 * starts false.
 */
namespace Fenreria.Interfaces.RawDataSource.Config
{
    public class PropertyShortStruct
    {
        public bool bPresent;
        public short value;
        public short min;
        public short max;
        public short increment;
        public string units;
        public string unitsAbbr;
    }
}
