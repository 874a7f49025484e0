namespace Fenreria.Source.PGRCamera
{
    /// <summary>
    /// Static class containing Point Grey registers, structure, and constants
    /// </summary>
    public static class PGRDef
    {
        /// <summary>
        /// Register Description - Initialize
        /// First bit: 1-SingleShot  0-Cont
        /// Second bit: 1-initialized
        /// </summary>
        public const uint INITIALIZE = 0x0;

        /// <summary>
        /// This is the value written to INITIALIZE, with only the top bit set.
        /// </summary>
        public const uint _Initialize = 0x80000000;

        /// <summary>
        /// Software Trigger
        /// </summary>
        public const uint SOFTWARE_TRIGGER = 0x62C;

        /// <summary>
        /// Video Format Inquiry
        /// </summary>
        public const uint V_FORMAT_INQ = 0x100;

        /// <summary>
        /// Video Mode 0 Inquiry
        /// </summary>
        public const uint V_MODE_INQ_0 = 0x180;
        /// <summary>
        /// This is the first rate-inquiry register, next after the mode inquiries at 0x180.
        /// </summary>
        public const uint V_RATE_INQ_0_0 = 0x200;

        /// <summary>
        /// Video Mode 7 Inquiry
        /// </summary>
        public const uint V_MODE_INQ_7 = 0x2e0;

        /// <summary>
        /// Parallel I/O Support Inquiry
        /// </summary>
        public const uint PIO_CONTROL_CSR_INQ = 0x48c;

        /// <summary>
        /// Frame Rate
        /// </summary>
        public const uint CURRENT_FRAME_RATE = 0x600;

        /// <summary>
        /// Video Mode
        /// </summary>
        public const uint CURRENT_VIDEO_MODE = 0x604;

        /// <summary>
        /// Video Format
        /// </summary>
        public const uint CURRENT_VIDEO_FORMAT = 0x608;

        /// <summary>
        /// The size of one pixel in bits.
        /// </summary>
        public const uint IMAGE_DATA_FORMAT = 0x1048;

        /// <summary>
        /// The size of one pixel in bits.
        /// </summary>
        public const uint Y16_DataFormat = (0x80000000);

        /// <summary>
        /// GPIO_CTRL_PIN_0
        /// </summary>
        public const uint GPIO_CTRL_PIN_0 = 0x1110;

        /// <summary>
        /// GPIO_CTRL_PIN_1
        /// </summary>
        public const uint GPIO_CTRL_PIN_1 = 0x1120;
        /// <summary>
        /// This is a bit index within PIO_DIRECTION, not a register address. Bit 1 is used for the
        /// data pin.
        /// </summary>
        public const uint GPIO_DATA_PIN = 0x01;

        /// <summary>
        /// GPIO_CTRL_PIN_2
        /// </summary>
        public const uint GPIO_CTRL_PIN_2 = 0x1130;

        /// <summary>
        /// CSR offset for GPIO3 SCLK
        /// </summary>
        public const uint GPIO_SCLK_PIN = 0x02;

        /// <summary>
        /// General-Purpose I/O Input
        /// </summary>
        public const uint GPIO_INPUT = (0x80000000);

        /// <summary>
        /// General-Purpose I/O Output
        /// </summary>
        public const uint GPIO_OUTPUT = (0x80010000);

        /// <summary>
        /// Asynchronous trigger with exposure function
        /// </summary>
        public const uint GPIO_ASYNC_TRIGGER = (0x80020000);

        /// <summary>
        //GPIO Direction Register
        // Bit 0: GPIO3 data
        // Bit 1: GPIO3 sclk
        /// </summary>
        public const uint PIO_DIRECTION = 0x11F8;

        /// <summary>
        /// General-Purpose I/O pin 0
        /// </summary>
        public const uint GPIO0 = (0x80000000);

        /// <summary>
        /// Data Flash Control Register
        /// </summary>
        public const uint DATA_FLASH_CTRL = 0x1240;

        /// <summary>
        /// Data Flash Data
        /// </summary>
        public const uint DATA_FLASH_DATA = 0x1244;

        /// <summary>
        /// Relative Tap Balance
        /// 0x800 = 0
        /// 0x000 = -2048
        /// 0fff = 2047
        /// </summary>
        public const uint TAP_BALANCE = 0x1908;

        /// <summary>
        /// Sensor Board Information Register
        /// </summary>
        public const uint SENSOR_BOARD_INFO = 0x1F28;

        /// <summary>
        /// SENSOR_BOARD_INFO: Sensor Type
        /// </summary>
        public const uint SONY_ICX274 = 0x00500000;

        /// <summary>
        /// SENSOR_BOARD_INFO: Sensor Type
        /// </summary>
        public const uint SONY_ICX414 = 0x00800000;

        /// <summary>
        /// SENSOR_BOARD_INFO: Sensor Type
        /// </summary>
        public const uint SONY_ICX687 = 0x01C00000;

        /// <summary>
        /// SENSOR_BOARD_INFO: Sensor Type
        /// </summary>
        public const uint SCOR_13FF = 0x00300000;

        /// <summary>
        /// This sensor type is all zeros, so it matches any board info value whose type field is
        /// clear.
        /// </summary>
        public const uint MICRON_MT9V022 = 0x00000000;

        /// <summary>
        /// SENSOR_BOARD_INFO: Clock Rate Register
        /// </summary>
        public const uint CLOCK_RATE = 0x1984;

        /// <summary>
        /// This is a value written to or compared with CLOCK_RATE, not a register address.
        /// </summary>
        public const uint CLOCK_RATE_HIGH = 0x29b;

        /// <summary>
        /// SENSOR_BOARD_INFO: Firmware Version Register
        /// </summary>
        public const uint FIRMWARE_VERSION = 0x1F60;

        /// <summary>
        /// SENSOR_BOARD_INFO: Firmware Version masks
        /// </summary>
        public const uint REVISION_MAJOR = 0xFF000000;

        /// <summary>
        /// SENSOR_BOARD_INFO: Firmware Version masks
        /// </summary>
        public const uint REVISION_MINOR = 0x00FF0000;

        /// <summary>
        /// SENSOR_BOARD_INFO: Firmware Version masks
        /// </summary>
        public const uint REVISION_TYPE = 0x0000F000;

        /// <summary>
        /// SENSOR_BOARD_INFO: Firmware Version masks
        /// </summary>
        public const uint REVISION_NUMBER = 0x00000FFF;

        /// <summary>
        /// These IDs combine a sensor type with a low model byte. For example, GRASSHOPPER_20 is
        /// SONY_ICX274 (0x00500000) OR 0x0D.
        /// </summary>
        public const uint GS3_U3_28S4M = 0x01C0000D;
        public const uint GRASSHOPPER_03 = 0x0080000D;
        public const uint GRASSHOPPER_20 = 0x0050000D;
        /// <summary>
        /// The Scorpion IDs use the same sensor bits with a low byte of 0x03, so the low byte tells
        /// the two families apart.
        /// </summary>
        public const uint SCORPION_03 = 0x00800003;
        public const uint SCORPION_20 = 0x00500003;

        /// <summary>
        /// FIREFLY camera type ID
        /// </summary>
        public const uint FIREFLY_MV = 0x08;

        /// <summary>
        /// These are small model IDs in the same range as FIREFLY_MV, not sensor-board masks.
        /// </summary>
        public const uint BEAMSTAR_FX33 = 0x65;
        public const uint BEAMSTAR_FX50 = 0x66;
        public const uint BEAMSTAR_FX33HD = 0x67;

        /// <summary>
        /// VIDEO_MODE_INQ Table
        /// </summary>
        public static int[][][] V_MODE_INQ = new int[][][]
        {
            // 0 { new int[] {foramt,width,height,binning,bpp}, etc }
            new int[][]{new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{5, 640,  480,  2,  8}, new int[]{6,  640,  480,  2, 16}, new int[]{0, 0, 0, 0}},		

            // 1 {}
            new int[][]{new int[]{0}, new int[]{0}, new int[]{7, 800,  600,  2,  8}, new int[]{0, 0, 0, 0}, new int[]{0, 0, 0, 0}, new int[]{8, 1024, 768,  1,  8}, new int[]{19, 800,  600,  2, 16}, new int[]{9,  1024, 768,  1, 16}},  

            // 2 {}
            new int[][]{new int[]{0}, new int[]{0}, new int[]{10,1280, 960,  1,  8}, new int[]{0}, new int[]{0}, new int[]{11, 1600, 1200, 1,  8}, new int[]{24, 1280, 960,  1, 16}, new int[]{52, 1600, 1200, 1, 16}},			

            // 3 {}
            new int[][]{new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0},  new int[]{0}},			

            // 4 {}
            new int[][]{new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0},  new int[]{0}},	

            // 5 {}
            new int[][]{new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0},  new int[]{0}},	

            // 6 {}
            new int[][]{new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0},  new int[]{0}}, 

            // 7 {}
            new int[][]{new int[] {15, 0,     0,    1,  0}, new int[] {15, 0,     0,    2,  0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0}, new int[]{0},  new int[] {15, 0, 0, 1, 0}}                  
        };

        /// <summary>
        /// FlyCapture 2 Video Format
        /// </summary>
        public const int FORMAT_FORMAT = 0;

        /// <summary>
        /// FlyCapture 2 Video Format
        /// </summary>
        public const int FORMAT_WIDTH = 1;

        /// <summary>
        /// FlyCapture 2 Video Format
        /// </summary>
        public const int FORMAT_HEIGHT = 2;

        /// <summary>
        /// FlyCapture 2 Video Format
        /// </summary>
        public const int FORMAT_BINNING = 3;

        /// <summary>
        /// FlyCapture 2 Video Format
        /// </summary>
        public const int FORMAT_BPP = 4;

        /// <summary>
        /// FlyCapture 2 Video Format
        /// </summary>
        public const int NUM_KEYWORDS = 8;
        /// <summary>
        /// These are indices used to select a dongle kind.
        /// </summary>
        public const int dongleLBAPC = 0;
        public const int dongleM2 = 1;
        /// <summary>
        /// FlyCaptureVideoModeStruct
        /// </summary>
        public struct _FlyCaptureVideoModeStruct
        {
            /// <summary>
            /// The struct is a plain value holder. The constructor is needed to set all three
            /// fields at once.
            /// </summary>
            public _FlyCaptureVideoModeStruct(int w, int h, int r)
            {
                width = w;
                height = h;
                resolution = r;
            }
            public int width;
            public int height;
            public int resolution;
        }
    }
}
