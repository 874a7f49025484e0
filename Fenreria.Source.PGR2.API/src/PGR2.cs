/*
 * Holds the pieces of the FlyCapture2 camera source that sit outside the camera API itself: a
 * frame format type, a serializable exception, register offsets, bit values and a video mode table
 * in PGRDef, and an enumerator that lists cameras. The enumerator does no camera work of its own;
 * it fetches an IPGR2API from the core logic trunk by name and hands each enumeration call to that
 * API's EnumerateCameras.
 */
using FlyCapture2Managed;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Polly;
using Fenreria.Interfaces;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System.Runtime.CompilerServices;
using Fenreria.Interfaces.DataSource;

[assembly: CLSCompliantAttribute(true)]
namespace Fenreria.Source.PGR2.API
{
    [Serializable]
    class PGRFrameFormat : RawFrame
    {
        /// <summary>
        /// The size, encoding and binning go to RawFrame; the maximum size and offsets are kept
        /// here, so a format records both the region of interest and the sensor area it sits in.
        /// </summary>
        public PGRFrameFormat(int width, int height, int maxWidth, int maxHeight, int offsetX,
            int offsetY, DataEncoding encoding, int binningX, int binningY, BinType binType)
            : base(width, height, encoding, binningX, binningY, binType)
        {
            // These fields are not declared in this class, so they come from RawFrame and are
            // filled after the base constructor has run.
            _maxWidth = maxWidth;
            _maxHeight = maxHeight;
            _offsetX = offsetX;
            _offsetY = offsetY;
        }
    }

    #region Exception

    [Serializable]
    public class PGR2Exception : Exception
    {
        public PGR2Exception() { }
        public PGR2Exception(string message) : base(message) { }
        public PGR2Exception(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Serialization constructor; with [Serializable] it lets the exception be rebuilt from
        /// SerializationInfo when it crosses a serialization boundary.
        /// </summary>
        protected PGR2Exception(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region Definitions
    /// <summary>
    /// Register offsets, bit values and a video mode table for PGR cameras, imported into other
    /// files through "using static" so the names can be used unqualified.
    /// </summary>
    public static class PGRDef
    {
        // ---------   Definitions  and Structures 	
        public const uint INITIALIZE = 0x00000000;
        public const uint _Initialize = 0x80000000;
        public const uint SOFTWARE_TRIGGER = (0x62C);
        public const uint V_FORMAT_INQ = (0x100);
        public const uint V_MODE_INQ_0 = (0x180);
        public const uint V_RATE_INQ_0_0 = (0x200);
        public const uint V_MODE_INQ_7 = (0x2e0);
        public const uint PIO_CONTROL_CSR_INQ = (0x48C);
        public const uint CURRENT_FRAME_RATE = (0x600);
        public const uint CURRENT_VIDEO_MODE = (0x604);
        public const uint CURRENT_VIDEO_FORMAT = (0x608);
        public const uint IMAGE_DATA_FORMAT = (0x1048);
        /// <summary>
        /// Y16_DataFormat, GPIO_INPUT and GPIO0 share the value 0x80000000, so a value like this is
        /// told apart only by the register offset it is written to or read from.
        /// </summary>
        public const uint Y16_DataFormat = 0x80000000;
        public const uint GPIO_CTRL_PIN_0 = (0x1110);
        public const uint GPIO_CTRL_PIN_1 = (0x1120);
        public const uint GPIO_DATA_PIN = (0x01);
        public const uint GPIO_CTRL_PIN_2 = (0x1130);
        public const uint GPIO_SCLK_PIN = (0x02);
        public const uint GPIO_INPUT = (0x80000000);
        public const uint GPIO_OUTPUT = (0x80010000);
        public const uint GPIO_ASYNC_TRIGGER = (0x80020000);
        public const uint PIO_DIRECTION = (0x11F8);
        public const uint GPIO0 = (0x80000000);
        public const uint DATA_FLASH_CTRL = (0x1240);
        public const uint DATA_FLASH_DATA = (0x1244);
        public const uint TAP_BALANCE = (0x1908);
        public const uint SENSOR_BOARD_INFO = (0x1F28);
        public const uint SONY_ICX274 = (0x00500000);
        public const uint SONY_ICX414 = (0x00800000);
        public const uint SONY_ICX687 = (0x01C00000);
        public const uint SONY_ICX818 = (0x02B00000);
        public const uint SCOR_13FF = (0x300000);
        public const uint MICRON_MT9V022 = (0x00000000);
        public const uint CLOCK_RATE = (0x1984);
        public const uint CLOCK_RATE_HIGH = (0x29B);
        public const uint FIRMWARE_VERSION = (0x1F60);
        /// <summary>
        /// These four masks split a 32-bit word into bit fields that do not overlap; for a word of
        /// 0x02041005, masking with REVISION_MAJOR gives 0x02000000, which is 2 after a shift right
        /// by 24, and masking with REVISION_NUMBER gives 0x005.
        /// </summary>
        public const uint REVISION_MAJOR = (0xFF000000);
        public const uint REVISION_MINOR = (0x00FF0000);
        public const uint REVISION_TYPE = (0x0000F000);
        public const uint REVISION_NUMBER = (0x0000FFF);
        public const uint CM3_U3_28S4M = (0x02B0000C);
        public const uint GS3_U3_28S4M = (0x01C0000B);
        public const uint GRASSHOPPER_03 = (0x0080000B);
        public const uint GRASSHOPPER_20 = (0x0050000B);
        public const uint SCORPION_03 = (0x800002);

        /// <summary>
        /// Indexes into a five-element entry of V_MODE_INQ; for V_MODE_INQ[1][5] = {8, 1024, 768,
        /// 1, 8}, FORMAT_FORMAT reads 8, FORMAT_WIDTH 1024, FORMAT_HEIGHT 768, FORMAT_BINNING 1 and
        /// FORMAT_BPP 8. Entries built as new int[1] or new int[4] are shorter, so callers must
        /// check Length before using FORMAT_WIDTH or FORMAT_BPP, or the index is out of range.
        /// </summary>
        public const int FORMAT_FORMAT = 0;
        public const int FORMAT_WIDTH = 1;
        public const int FORMAT_HEIGHT = 2;
        public const int FORMAT_BINNING = 3;
        public const int FORMAT_BPP = 4;

        // Definitions
        public const int NUM_KEYWORDS = 8;
        /// <summary>
        /// Index values for the two dongle kinds, to be read alongside NUM_KEYWORDS.
        /// </summary>
        public const int dongleLBAPC = 0;
        public const int dongleM2 = 1;

        // V_MODE_INQ holds the universal resolution mode that corresponds to any given
        // format, mode, and rate combination. If the value is 1, the resolution is not
        // supported.
        public static Int32[][][] V_MODE_INQ = {

        new int[][]{
            new int[1],
            new int[1],
            new int[1],
            new int[1],
            new int[1],
            new int[] {5, 640, 480, 2, 8},
            new int[] {6, 640, 480, 2, 16},
            new int[4],
        },

        new int[][]{
            new int[1],
            new int[1],
            new int[] {7, 800, 600, 2, 8},
            new int[4],
            new int[4],
            new int[] {8, 1024, 768, 1, 8},
            new int[] {19, 800, 600, 2, 16},
            new int[] {9, 1024, 768, 1, 16},
        },

        new int[][]{
            new int[1],
            new int[1],
            new int[] {10, 1280, 960, 1, 8},
            new int[1],
            new int[1],
            new int[] {11, 1600, 1200, 1, 8},
            new int[] {24, 1280, 960, 1, 16},
            new int[] {52, 1600, 1200, 1, 16},
        },

        new int[][]{
            new int[1],  //{ V_MODE_INQ_3_0_0 =  1 }
            new int[1],  //{ V_MODE_INQ_3_0_1 =  1 }
            new int[1],  //{ V_MODE_INQ_3_0_2 =  1 }
            new int[1],  //{ V_MODE_INQ_3_0_3 =  1 }
            new int[1],  //{ V_MODE_INQ_3_0_4  =  1 }
            new int[1],  //{ V_MODE_INQ_3_0_5  =  1 }
            new int[1],  //{ V_MODE_INQ_3_0_6  =  1}
            new int[1],  //{ V_MODE_INQ_3_0_7 =  1 }
        },

        new int[][]{
            new int[1],  //{ V_MODE_INQ_4_0_0 =  1 }
            new int[1],  //{ V_MODE_INQ_4_0_1 =  1 }
            new int[1],  //{ V_MODE_INQ_4_0_2 =  1 }
            new int[1],  //{ V_MODE_INQ_4_0_3 =  1 }
            new int[1],  //{ V_MODE_INQ_4_0_4  =  1 }
            new int[1],  //{ V_MODE_INQ_4_0_5  =  1 }
            new int[1],  //{ V_MODE_INQ_4_0_6  =  1}
            new int[1],  //{ V_MODE_INQ_4_0_7 =  1 }
        },

        new int[][]{
            new int[1],  //{ V_MODE_INQ_5_0_0 =  1 }
            new int[1],  //{ V_MODE_INQ_5_0_1 =  1 }
            new int[1],  //{ V_MODE_INQ_5_0_2 =  1 }
            new int[1],  //{ V_MODE_INQ_5_0_3 =  1 }
            new int[1],  //{ V_MODE_INQ_5_0_4 =  1 }
            new int[1],  //{ V_MODE_INQ_5_0_5 =  1 }
            new int[1],  //{ V_MODE_INQ_5_0_6 =  1}
            new int[1],  //{ V_MODE_INQ_5_0_7 =  1 }
        },

        new int[][]{
            new int[1],  //{ V_MODE_INQ_6_0_0 =  1 }
            new int[1],  //{ V_MODE_INQ_6_0_1 =  1 }
            new int[1],  //{ V_MODE_INQ_6_0_2 =  1 }
            new int[1],  //{ V_MODE_INQ_6_0_3 =  1 }
            new int[1],  //{ V_MODE_INQ_6_0_4 =  1 }
            new int[1],  //{ V_MODE_INQ_6_0_5 =  1 }
            new int[1],  //{ V_MODE_INQ_6_0_6 =  1}
            new int[1],  //{ V_MODE_INQ_6_0_7 =  1 }
        },

        new int[][]{
            new int[] {15, 0, 0, 1, 0},
            new int[] {15, 0, 0, 2, 0},
            new int[1],					// { V_MODE_INQ_7_0_2 =  1 }
            new int[1],					// { V_MODE_INQ_7_0_3 =  1 }
            new int[1],					// { V_MODE_INQ_7_0_4 =  1 }
            new int[1],					// { V_MODE_INQ_7_0_5 =  1 }
            new int[1],					// { V_MODE_INQ_7_0_6 =  1}
            new int[] {15, 0, 0, 1, 0},
        }
    };

        // camera specific features
        public struct _FlyCaptureVideoModeStruct
        {
            public int width;
            public int height;
            public int resolution;

            /// <summary>
            /// Fills all three fields in one step, because a struct constructor must assign every
            /// field before it returns.
            /// </summary>
            public _FlyCaptureVideoModeStruct(int w, int h, int r)
            {
                width = w;
                height = h;
                resolution = r;
            }

        }

    }

    #endregion

    #region PGRDS

    /// <summary>
    /// Makes PGR cameras available through the generic IRawDataSourceEnumerator interface by
    /// passing each request on to the camera API.
    /// </summary>
    public class PGRRawDataSourceEnumerator : TreePattern.SingletonRefObject, IRawDataSourceEnumerator
    {
        /// <summary>
        /// Looked up once in the constructor and never replaced; every enumeration goes through
        /// this instance.
        /// </summary>
        readonly IPGR2API _api;
        readonly ICoreLogicTrunk _trunk;

        public IList<IDSInfo> EnumerateDataSources()
        {
            return _api.EnumerateCameras();
        }

        /// <summary>
        /// The API is found by the string form of PGRInterfaces.PGR_CAMERA_API; if the trunk
        /// returns nothing or an object that is not an IPGR2API, the "as" cast leaves _api null and
        /// EnumerateDataSources then throws a NullReferenceException.
        /// </summary>
        public PGRRawDataSourceEnumerator(ICoreLogicTrunk trunk)
        {
            _trunk = trunk;
            _api = _trunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGR2API;
        }

        /// <summary>
        /// The runtime runs a static constructor once, before the first instance is built, so
        /// NativeAssemblyResolver.Resolve is called for FlyCapture2Managed ahead of any camera
        /// enumeration done through this type.
        /// </summary>
        static PGRRawDataSourceEnumerator()
        {
            NativeAssemblyResolver.Resolve("FlyCapture2Managed");
        }
    }

    #endregion
}
