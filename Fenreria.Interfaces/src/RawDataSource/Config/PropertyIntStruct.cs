/*
 * Describes one int setting with its value, min-max range, increment and units, and bPresent
 * starts false.
 */
namespace Fenreria.Interfaces.RawDataSource.Config
{
    public class PropertyIntStruct
    {
        public bool bPresent;
        public int value;
        public int min;
        public int max;
        public int increment;
        public string units;
        public string unitsAbbr;
    }
}
