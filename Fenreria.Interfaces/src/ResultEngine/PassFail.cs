using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// This enum is persisted, so if you change this, be sure to
    /// check/update all of your persisted data. For instance, if this
    /// changes, you must have some way to have backward compatability. Or
    /// you risk a crash when it tries to deserialize into the wrong type.
    /// </summary>
    /// <remarks>Copied from FenreriaTwo.Core Result.cs</remarks>
    public enum PassFail
    {
        /// <summary>
        /// Passed testing conditions
        /// </summary>
        PASSED,
        /// <summary>
        /// Failed testing conditions
        /// </summary>
        FAILED,
        /// <summary>
        /// not enabled/executed
        /// </summary>
        NOT_ENABLED,
        /// <summary>
        /// System could not determine pass/fail conditions
        /// </summary>
        INCONCLUSIVE,

        // The name that the second program's result listeners (018) use for a result without limits.
        NotApplicable = NOT_ENABLED
    }
}
