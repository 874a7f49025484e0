/*
 * Enums whose member names, converted by ToString, serve as keys in persisted state dictionaries,
 * as ElrenoTrigger does for its trigger setting.
 */
namespace Fenreria.Source.Elreno
{
    public enum ElrenoCoreLogicTrunkState
    {
        TRIGGER,
        EGB,
        BPP,
        FRAMERATE,
        RAWDATASOURCE
    }

    public enum ElrenoFrameRateState
    {
        RATE
    }

    public enum ElrenoEGBState
    {
        EXPOSURE,
        GAIN,
        BLACK_LEVEL
    }

    public enum ElrenoBPPState
    {
        BPP
    }

    /// <summary>
    /// TRIGGERED holds the bool written by ElrenoTrigger.GetState.
    /// </summary>
    public enum ElrenoTriggerState
    {
        /// <summary>
        /// Renaming this member changes the key, so SetState would then skip state saved under the
        /// old name.
        /// </summary>
        TRIGGERED
    }
}
