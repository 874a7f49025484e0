namespace Fenreria.Interfaces.BeamMaker
{ 
    public enum GeneratorType
    {
        /// <summary>
        /// Numbers are explicit, so existing members must keep their values when members are added.
        /// </summary>
        None = 0,
        Hermite = 1,
        Laguerre = 2,
        Donut = 3,
        Caustic = 4,
        // The beam array, whose beam size panel (097) edits its X width alone.
        Array = 5,
    }
}
