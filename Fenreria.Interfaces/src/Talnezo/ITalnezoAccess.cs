namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Flags that show or hide each group of Talnezo camera controls.
    /// </summary>
    public interface ITalnezoAccess
    {
        bool FrameFormatOn
        {
            get;
            set;
        }

        bool FrameRateOn
        {
            get;
            set;
        }

        bool EGBOn
        {
            get;
            set;
        }

        bool TriggerOn
        {
            get;
            set;
        }

        bool CaptureOn
        {
            get;
            set;
        }

        /// <summary>
        /// Info, firmware, cooling and correction groups apply only to Talnezo cameras.
        /// </summary>
        bool TalnezoInfoOn
        {
            get;
            set;
        }
        bool TalnezoFWInfoOn
        {
            get;
            set;
        }
        bool TalnezoCoolingOn
        {
            get;
            set;
        }

        bool TalnezoCorrectionOn
        {
            get;
            set;
        }

    }
}
