using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.Quabevel
{
    /// <summary>
    /// The offsets fix this layout by hand, and the fields must stay at these positions for native
    /// interop. Fields that share an offset overlay each other, so writing one overwrites the
    /// other.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [System.Serializable]
    public struct LucamSnapShot
    {
        [FieldOffset(0)]
        public float exposure;			//exposure in seconds

        [FieldOffset(4)]
        public float gain;				//gain multiplier

        /// <summary>
        /// The rgb and mcy gain blocks both start at byte 8 and take 16 bytes, reaching byte 24.
        /// Only one of the two applies, depending on the camera type.
        /// </summary>
        [FieldOffset(8)]
        public rgb rgb;					//different field for rgb and mono cameras

        [FieldOffset(8)]
        public mcy mcy;					//different field for mcy and cmyk cameras

        /// <summary>
        /// The bool overlays the low bytes of strobeFlags, so setting the flags after useStrobe
        /// changes what useStrobe reads.
        /// </summary>
        [FieldOffset(24)]
        public bool useStrobe;			//enable strobe

        [FieldOffset(24)]
        public LucamCameraPropFlags strobeFlags;	//flags are LUCAM_PROP_RELTOSHUTTER and/or LUCAM_PROP_TOEND

        [FieldOffset(28)]
        public float strobeDelay;		//strobe delay in seconds

        [FieldOffset(32)]
        public bool useHwTrigger;		//enable trigger input

        [FieldOffset(36)]
        public float timeout;			//snapshot frame timeout in seconds, -1 = wait forever

        /// <summary>
        /// Bytes 40 to 67 belong to the frame format. Resizing LucamFrameFormat would overlap
        /// shutterType at byte 68.
        /// </summary>
        [FieldOffset(40)]
        public LucamFrameFormat format; //frame format definition. If it set to NULL,
        //the camera's current format will be used.
        [FieldOffset(68)]
        public uint shutterType;		//older models are LUCAM_SHUTTER_TYPE_GLOBAL

        [FieldOffset(72)]
        public float exposureDelay;    //# of seconds to delay the exposure.

        /// <summary>
        /// The bool shares its bytes with ulReserved1, so whichever of the two is assigned last
        /// wins.
        /// </summary>
        [FieldOffset(76)]
        public bool bufferlastframe;   //PRIVATE - used to buffer the last frame in
        //external trigger mode

        [FieldOffset(76)]
        public uint ulReserved1;        //unused space.

        [FieldOffset(80)]
        public uint ulReserved2;        //unused space.

        [FieldOffset(84)]
        public float flReserved1;       //unused space.

        [FieldOffset(88)]
        public float flReserved2;       //unused space.

        /// <summary>
        /// The commonly used snapshot constructor
        /// </summary>
        /// <param name="exposureVal">The value time in seconds to allow the camera to "see" the beam, the first parameter passed to LucamAttributes()</param>
        /// <param name="gainVal">The value of the LucamCameraProperty.GAIN to preform the snap shot</param>
        /// <param name="hwTrigger">When true, the camera expects to trigger the capture and read the data, when false the camera reads the data when availible</param>
        /// <param name="strobe">When true, the strobe signal (TTL high) is SET while the camera is counting exposure time</param>
        /// <param name="frameFormat">The frame format used for the snapshot</param>
        public LucamSnapShot(double exposureVal, double gainVal, bool hwTrigger, bool strobe, LucamFrameFormat frameFormat)
        {
            this.exposure = (float)exposureVal;
            this.gain = (float)gainVal;
            // All four colour gains are set to 1.0. Because mcy is assigned next into the same
            // bytes, the final values come from mcy.
            this.rgb = new rgb(1.0f, 1.0f, 1.0f, 1.0f);
            this.mcy = new mcy(1.0f, 1.0f, 1.0f, 1.0f);
            
            // The order matters here: strobeFlags overlays useStrobe, so the flags are cleared
            // first and useStrobe is assigned last to carry the caller's strobe choice.
            this.strobeFlags = 0;
            this.useStrobe = strobe;
            this.strobeDelay = 0.0f;
            
            this.useHwTrigger = hwTrigger;
            
            // A timeout of -1 means wait forever for the frame.
            this.timeout = -1.0f;
            this.format = frameFormat;
            this.shutterType = 0;
            
            this.exposureDelay = 0.0f;
            this.bufferlastframe = false;
            
            // The order matters here: ulReserved1 overlays bufferlastframe, which was just
            // assigned. Writing zero leaves that flag false.
            this.ulReserved1 = 0;
            this.ulReserved2 = 0;
            this.flReserved1 = 0;
            this.flReserved2 = 0;
        }
    }
    [System.Serializable]
    public struct rgb
    {
        public float gainRed;          //red gain multiplier
        public float gainBlue;         //blue gain multiplier
        public float gainGrn1;         //green in the red row gain multiplier
        public float gainGrn2;         //green in the blue row gain multiplier
        
        public rgb(float gRed, float gBlue, float gGrn1, float gGrn2)
        {
            this.gainRed = gRed;          //red gain multiplier
            this.gainBlue = gBlue;         //blue gain multiplier
            this.gainGrn1 = gGrn1;         //green in the red row gain multiplier
            this.gainGrn2 = gGrn2;         //green in the blue row gain multiplier
        }
    }

    [System.Serializable]
    public struct mcy
    {
        public float gainMag;          //magenta gain multiplier
        public float gainCyan;         //cyan gain multiplier
        public float gainYel1;         //yellow in the magenta row gain multiplier
        public float gainYel2;         //yellow in the cyan row gain multiplier
        
        public mcy(float gMag, float gCyan, float gYel1, float gYel2)
        {
            this.gainMag = gMag;          //magenta gain multiplier
            this.gainCyan = gCyan;         //cyan gain multiplier
            this.gainYel1 = gYel1;         //yellow in the magenta row gain multiplier
            this.gainYel2 = gYel2;         //yellow in the cyan row gain multiplier
        }
    }
}
