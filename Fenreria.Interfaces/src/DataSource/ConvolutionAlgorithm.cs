namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Low-pass filter choices with their kernel sizes; LPF_None turns filtering off.
    /// </summary>
    public enum ConvolutionAlgorithm
    {
        LPF_None,
        LPF1_3X3,
        LPF1_5X5,
        LPF1_7X7,
        LPF2_3X3,
        LPF3_3X3,

        // The names under which 033's processor, ultracal and gain table turn filtering off.
        None = LPF_None,
        Disabled = LPF_None,
    }
}
