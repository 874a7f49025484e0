/*
 * Numbers frame information and spatial privileges from 0; FRAMEINFO_PRIVILEGE is 0 here but 1 in
 * ResultGroupPrivileges, so same-named members of the two enums differ by value.
 */
namespace Fenreria.Interfaces.Computations
{
    public enum FrameInfoPrivileges
    {
        FRAMEINFO_PRIVILEGE,
        SEQUENCEID_PRIVILEGE,
        WIDTH_PRIVILEGE,
        HEIGHT_PRIVILEGE,
        TIMESTAMP_PRIVILEGE,
        BITSPERPIXEL_PRIVILEGE,
        PIXELSCALEX_PRIVILEGE,
        PIXELSCALEY_PRIVILEGE,
        OFFSETX_PRIVILEGE,
        OFFSETY_PRIVILEGE,
        BINNINGX_PRIVILEGE,
        BINNINGY_PRIVILEGE,
        GAMMA_PRIVILEGE,
        COMMENT_PRIVILEGE,
        SCALE_PRIVILEGE
    }

    public enum SpatialPrivileges
    {
      SQUARE_PRIVILEGE,
      RECTANGLE_PRIVILEGE
    }
}
