/*
 * Scales raw intensity counts down by two to the power Shift, and back up for the reverse
 * conversion.
 */
using EvsaLix.Results.Properties;

namespace EvsaLix.Results.Translation
{
    public class IntensityTranslator : IIntensityTranslator
    {
        public int Shift { get; private set; }

        public string DefaultFormat => "F0";

        public string Units => Resources.CountsSymbol;

        /// <summary>
        /// Shift starts at 0, so values pass unchanged until ChangeShift is called; with Shift 2,
        /// 1000 becomes 1000 / 4 = 250.
        /// </summary>
        public virtual double Translate(double value) => value/(1 << Shift);

        public virtual double TranslateToBase(double value) => value*(1 << Shift);

        public void ChangeShift(int shift) => Shift = shift;
    }
}
