/*
 * Lists four frame-rate router names, implicitly numbered 0 through 3.
 */
namespace Fenreria.Shared
{
    public enum FrameRateRouterNames
    {
        FrameRateChanged,
        SupportedFrameRatesChanged,
        LiveFrameRateChanged,
        CurrentRateEventDue
    }
}
