namespace Fenreria.Interfaces.DataSource
{

    /// <summary>
    /// Chooses the mode of reference subtraction.
    /// </summary>
    public interface IReferenceSubtract
    {
        ReferenceSubtraction Subtract { get; set; }
    }

    /// <summary>
    /// None is 0, and is therefore the default value of the enum.
    /// </summary>
    public enum ReferenceSubtraction { None, Current, Gauss,
        // The name that 033's reference subtraction uses.
        Gaussian = Gauss }
}
