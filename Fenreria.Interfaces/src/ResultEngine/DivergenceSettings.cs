using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    //Deviation from design note: 
    //A dictionary was used instead of the public class defined in the DN as it is more consistent with the rest of the software
    public enum DivergenceSettings
    {
        /// <summary>
        /// Keys for the divergence settings dictionary; DIVERGENCE_METHOD selects which of the
        /// remaining keys are used.
        /// </summary>
        DIVERGENCE_METHOD,
        FIRST_POINT_X,
        FIRST_POINT_Y,
        FIRST_POINT_D,
        FOCAL_LENGTH,
        DETECTOR_DISTANCE,
        SEPARATION_DISTANCE
    }
}
