namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// The valid range runs from min to max in steps of increment. bPresent starts false.
    /// </summary>
    public class PropertyFloatStruct        // used to define the settings of all live devices
    {
        public bool  bPresent = false;
        public float value;
        public float min;
        public float max;
        public float increment;
        public string units;
        public string unitsAbbr;
    }
}
