/*
 * Describes one double setting with its value, min-max range, increment and units, and bPresent
 * starts false.
 */
namespace Fenreria.Interfaces.RawDataSource.Config
{
    public class PropertyDoubleStruct
    {
        public bool bPresent = false;
        public double value;
        public double min;
        public double max;
        public double increment;
        public string units;
        public string unitsAbbr;
    }
}
