/*
 * Groups on/off switches for beam maker features, plus a status-change handler whose sender
 * arrives untyped as object.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    public interface IBeamMakerAccess
    {
        bool ModeGeneratorOn { get; set; }
        bool BeamSizeOn { get; set; }
        bool FrameSizeOn { get; set; }
        bool FrameRateOn { get; set; }
        bool NoiseOn { get; set; }
        bool BeamLocationOn { get; set; }
        bool BeamArrayOn { get; set; }
        bool AutoZeroIntensity { get; set; }
        void UltracalStatusChange(object sender);
    }
}
