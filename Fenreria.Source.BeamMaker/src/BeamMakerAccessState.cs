/*
 * Declares three enums of named constants with no explicit values, so each member's number is its
 * position counted from zero. Inserting or reordering members changes those numbers.
 */
namespace Fenreria.Source.BeamMaker
{
    public enum BeamMakerAccessState
    {
        MODE_GENERATOR_ON,
        BEAM_SIZE_ON,
        FRAME_SIZE_ON,
        FRAME_RATE_ON,
        NOISE_ON,
        BEAM_LOCATION_ON,
        BEAMARRAY_ON,
        AUTO_ZERO_INTENSITY
    };

    public enum BeamMakerState
    {
        BEAM_SELECTED,
        BEAM_MAKER_STRUCTS,
        BEAM_TYPES,
        BEAM_SHAPE_STRUCTS,
        BEAM_TYPE,
        BEAM_ANGLE,
        BEAM_WIDTH_X,
        BEAM_WIDTH_Y,
        BEAM_TO_FRAME_SCALE_X,
        BEAM_TO_FRAME_SCALE_Y,
        BEAM_TO_INTENSITY_SCALE,
        PIXEL_SCALE_X,
        PIXEL_SCALE_Y,
        PIXEL_BITS,
    };

    public enum BeamMakerCoreLogicTrunkState
    {
        BEAMMAKER_ACCESS,
        FRAME_RATE,
        BEAMMAKER,
        LAGUERRE,
        HERMITE,
        DONUT,
        NOISE,
        MIXMODE,
        BEAM_ARRAY,
        RAW_DATA_SOURCE
    };
}
