/*
 * Gives results their user-facing display names and descriptions. The two d4Sigma results are
 * shown as Major and Minor, and every other name is passed to the base Enumerator.
 * RingCoreResultTranslatorCLT creates it so that translated results use these labels.
 */
using RingCoreProfiler.Shared;
using Fenreria.Result.Translator;
using Fenreria.TreePattern.Interfaces;

namespace RingCoreProfiler.ResultEngine
{
    public class RingCoreEnumerator : Enumerator
    {
        public RingCoreEnumerator(ISupportGetInterfaceX resultEngine) 
            : base(resultEngine)
        {
        }

        public override string GetDisplayName(string resultName)
        {
            // Matching is an exact, case-sensitive comparison with the nameof strings; any other
            // spelling goes to the base class.
            switch (resultName)
            {
                case nameof(RCRD.d4Sigma_XM_):
                    return "Major";
                case nameof(RCRD.d4Sigma_Ym_):
                    return "Minor";
                default:
                    return base.GetDisplayName(resultName);
            }
        }

        public override string GetDescription(string resultName)
        {
            switch (resultName)
            {
                case nameof(RCRD.d4Sigma_XM_):
                    return "Four times the standard deviation of the energy distribution " +
                        "evaluated in the Major transverse direction over the beam intensity profile.";
                case nameof(RCRD.d4Sigma_Ym_):
                    return "Four times the standard deviation of the energy distribution " +
                        "evaluated in the Minor transverse direction over the beam intensity profile.";
                default:
                    return base.GetDescription(resultName);
            }
        }
    }
}
