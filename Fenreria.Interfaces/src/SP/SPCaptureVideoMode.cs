/*
 * Numbers the SP capture video modes, where each fixed name carries a frame size and a pixel
 * format.
 */
using System;

namespace Fenreria.Interfaces.SP
{
  // Enum SPCaptureVideoMode
  public enum SPCaptureVideoMode
  {
    /// <summary>
    /// Values 0 to 12 hold thirteen Y8 sizes, and the Y12 block at 19 to 31 repeats them in the
    /// same order, so a Y12 value is its Y8 value plus 19 (800x600 is 4 as Y8 and 23 as Y12).
    /// </summary>
    SP_CAPTURE_VIDEOMODE_320x240Y8 = 0,
    SP_CAPTURE_VIDEOMODE_640x480Y8 = 1,
    SP_CAPTURE_VIDEOMODE_800x100Y8 = 2,
    SP_CAPTURE_VIDEOMODE_800x300Y8 = 3,
    SP_CAPTURE_VIDEOMODE_800x600Y8 = 4,
    SP_CAPTURE_VIDEOMODE_1024x768Y8 = 5,
    SP_CAPTURE_VIDEOMODE_1280x960Y8 = 6,
    SP_CAPTURE_VIDEOMODE_1280x1024Y8 = 7,
    SP_CAPTURE_VIDEOMODE_1360x1024Y8 = 8,
    SP_CAPTURE_VIDEOMODE_1600x100Y8 = 9,
    SP_CAPTURE_VIDEOMODE_1600x300Y8 = 10,
    SP_CAPTURE_VIDEOMODE_1600x600Y8 = 11,
    SP_CAPTURE_VIDEOMODE_1600x1200Y8 = 12,
    /// <summary>
    /// The six Y16 sizes sit at 13 to 18, and YUV422 at 32 to 37 lists the same sizes in order, so
    /// each YUV422 value is its Y16 value plus 19.
    /// </summary>
    SP_CAPTURE_VIDEOMODE_640x480Y16 = 13,
    SP_CAPTURE_VIDEOMODE_800x600Y16 = 14,
    SP_CAPTURE_VIDEOMODE_1024x768Y16 = 15,
    SP_CAPTURE_VIDEOMODE_1280x960Y16 = 16,
    SP_CAPTURE_VIDEOMODE_1360x1024Y16 = 17,
    SP_CAPTURE_VIDEOMODE_1600x1200Y16 = 18,
    SP_CAPTURE_VIDEOMODE_320x240Y12 = 19,
    SP_CAPTURE_VIDEOMODE_640x480Y12 = 20,
    SP_CAPTURE_VIDEOMODE_800x100Y12 = 21,
    SP_CAPTURE_VIDEOMODE_800x300Y12 = 22,
    SP_CAPTURE_VIDEOMODE_800x600Y12 = 23,
    SP_CAPTURE_VIDEOMODE_1024x768Y12 = 24,
    SP_CAPTURE_VIDEOMODE_1280x960Y12 = 25,
    SP_CAPTURE_VIDEOMODE_1280x1024Y12 = 26,
    SP_CAPTURE_VIDEOMODE_1360x1024Y12 = 27,
    SP_CAPTURE_VIDEOMODE_1600x100Y12 = 28,
    SP_CAPTURE_VIDEOMODE_1600x300Y12 = 29,
    SP_CAPTURE_VIDEOMODE_1600x600Y12 = 30,
    SP_CAPTURE_VIDEOMODE_1600x1200Y12 = 31,
    SP_CAPTURE_VIDEOMODE_640x480YUV422 = 32,
    SP_CAPTURE_VIDEOMODE_800x600YUV422 = 33,
    SP_CAPTURE_VIDEOMODE_1024x768YUV422 = 34,
    SP_CAPTURE_VIDEOMODE_1280x960YUV422 = 35,
    SP_CAPTURE_VIDEOMODE_1360x1024YUV422 = 36,
    SP_CAPTURE_VIDEOMODE_1600x1200YUV422 = 37,
    /// <summary>
    /// Values 38 and 39 are single sizes that belong to no block above.
    /// </summary>
    SP_CAPTURE_VIDEOMODE_320x240YUY2 = 38,
    SP_CAPTURE_VIDEOMODE_160x120YUV422 = 39,
    /// <summary>
    /// It equals 40, the number of fixed modes 0 to 39 before it, so values from 0 up to but not
    /// including it name only fixed sizes.
    /// </summary>
    SP_CAPTURE_NUM_VIDEOMODES = 40,
    SP_CAPTURE_VIDEOMODE_CUSTOM = 41,
    SP_CAPTURE_VIDEOMODE_CUSTOM_Y8 = 42,
    SP_CAPTURE_VIDEOMODE_CUSTOM_Y12 = 43,
    SP_CAPTURE_VIDEOMODE_CUSTOM_Y16 = 44,
    SP_CAPTURE_VIDEOMODE_NULL = 45,
    SP_CAPTURE_VIDEOMODE_ANY = 46,
  };
} // SP
