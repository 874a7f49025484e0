using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// VERTICAL is 0, HORIZONTAL is 1.
    /// </summary>
    public enum SmearCorrectionDirection { VERTICAL, HORIZONTAL,
        // A frame that was not smear corrected (039's frame metadata keys).
        None,
        // The names that 033's smear correction and line fits use.
        Vertical = VERTICAL, Horizontal = HORIZONTAL }

    /// <summary>
    /// Turns smear correction on or off and sets its direction.
    /// </summary>
    public interface ISmearCorrection : ISupportServerChange
    {
        bool On { get; set; }
        SmearCorrectionDirection Direction { get; set; }
    }
}
