/* Stand-in for the camera maker's two C libraries of its FireWire cameras (no camera is attached here), as
 * the PGR cameras' API (106, PGRCameraAPI) P/Invokes them: PGRFlyCapture_v100.dll (the flycapture* calls)
 * and FlyCapture2_C_v100.dll (the fc2* Format7 calls), which Fenreria.Source.PGRCamera.dll.config maps to
 * this one library under Mono, as both reach the same camera.
 * One camera on bus 0, named by PGRFLYCAPTURE_MODEL, PGRFLYCAPTURE_SERIAL and PGRFLYCAPTURE_SENSOR (the
 * sensor board register, hex) (README): a 640 x 480 sensor with the fixed video modes 640x480 Y8 and Y16,
 * Format7 modes 0 and 1 (the second 2 by 2 binned) and a 12 bit converter, on a bus of PGRFLYCAPTURE_BUS_SPEED
 * (the FlyCapture bus speed, S800 without it). Its registers are held as written; its properties (shutter,
 * gain, brightness, ...) are held within their ranges, the shutter's longest the frame period; a started
 * context hands over, at the frame rate that register 0x600 names, a ramp of the format set: each pixel its
 * column plus the frame's number. Values that the callers' own enums give (errors, properties, video modes,
 * bus speeds, camera models, pixel formats) are those of Fenreria.Interfaces.PGRCamera. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { FC_OK = 0, FC_FAILED = 1, FC_INVALID_ARGUMENT = 2, FC_INVALID_CONTEXT = 3, FC_ALREADY_STARTED = 6,
       FC_NOT_INITIALIZED = 14, FC_NOT_STARTED = 15, FC_MAX_BANDWIDTH_EXCEEDED = 16, FC_INVALID_MODE = 18,
       FC_INVALID_CUSTOM_SIZE = 20 };
enum { FC2_OK = 0, FC2_INVALID_PARAMETER = 7, FC2_INVALID_SETTINGS = 8, FC2_NOT_FOUND = 12 };
enum { PROPERTIES = 18, SHUTTER = 12, GAIN = 13, BRIGHTNESS = 0 };
enum { MODEL_DRAGONFLY = 0, MODEL_SCORPION = 2, MODEL_GRASSHOPPER = 11, MODEL_FIREFLY_MV = 14 };
enum { VIDEOMODE_640x480Y8 = 5, VIDEOMODE_640x480Y16 = 6, VIDEOMODE_CUSTOM = 15, VIDEOMODE_ANY = 16 };
#define MONO8 0x80000000u
#define SPEED_S800 3
#define WIDTH 640
#define HEIGHT 480
#define CSR_BASE 0xF0F00000u
#define FORMAT7_CSR 0xA000u /* where register 0x2E0 points: the Format7 mode 0 maximum size */

typedef struct { uint32_t seconds, microSeconds, cycleSeconds, cycleCount, cycleOffset; } Timestamp;
typedef struct {
    int32_t rows, cols, rowInc, videoMode;
    Timestamp timeStamp;
    uint8_t *data;
    int32_t stippled;
    uint32_t pixelFormat;
    uint32_t reserved[6];
} Image;
typedef struct {
    uint32_t serialNumber;
    int32_t cameraType, cameraModel;
    char modelName[512], vendorName[512], sensorInfo[512];
    int32_t dcamVer, nodeNum, busNum, maxBusSpeed;
    uint32_t reserved[116];
} InfoEx;
typedef struct { uint32_t minSizeBytes, maxSizeBytes, maxSizeEventBytes, reserved[8]; } PacketInfo;
/* FlyCapture2's Format7 records. */
typedef struct { int32_t mode; uint32_t offsetX, offsetY, width, height; uint32_t pixelFormat; uint32_t reserved[8]; } ImageSettings;
typedef struct { uint32_t recommendedBytesPerPacket, maxBytesPerPacket, unitBytesPerPacket, reserved[8]; } Format7PacketInfo;
typedef struct {
    uint32_t mode, maxWidth, maxHeight, offsetHStepSize, offsetVStepSize, imageHStepSize, imageVStepSize;
    uint32_t pixelFormatBitField, vendorPixelFormatBitField, packetSize, minPacketSize, maxPacketSize;
    float percentage;
    uint32_t reserved[16];
} Format7Info;

typedef struct { int initialized, started, connected; } Context;
typedef struct { int onOff, autoMode, value, min, max; float absMin, absMax; } Property;

static struct { uint32_t address, value; } registers[256];
static int register_count;
static Property properties[PROPERTIES];
static ImageSettings format7 = { 0, 0, 0, WIDTH, HEIGHT, MONO8 };
static uint8_t *frame;
static uint32_t frames;
static double next_frame;
static int powered;

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value && *value ? value : fallback;
}

static uint32_t serial_number(void) { return (uint32_t)strtoul(setting("PGRFLYCAPTURE_SERIAL", "7110001"), NULL, 10); }

static uint32_t *reg(uint32_t address)
{
    for (int i = 0; i < register_count; i++)
        if (registers[i].address == address)
            return &registers[i].value;
    if (register_count == 256)
        return NULL;
    registers[register_count].address = address;
    registers[register_count].value = 0;
    return &registers[register_count++].value;
}

static double now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1e3 + t.tv_nsec / 1e6;
}

/* The frame rate that register 0x600 names (its top three bits: 1.875 fps doubled that many times). */
static double frame_rate(void) { return 1.875 * (1 << (*reg(0x600) >> 29)); }

static void property(int id, int value, int min, int max, float absMin, float absMax)
{
    Property p = { 1, 0, value, min, max, absMin, absMax };
    properties[id] = p;
}

static void power_on(void)
{
    if (powered)
        return;
    powered = 1;
    *reg(0x100) = 0x80000000u;                       /* format 0 */
    *reg(0x180) = 0x06000000u;                       /* its modes 5 and 6: 640x480 Y8 and Y16 */
    *reg(0x214) = *reg(0x218) = 0xFC000000u;         /* each at 1.875 to 60 fps */
    *reg(0x2E0) = (0xF00000u + FORMAT7_CSR) / 4;      /* a quadlet offset from 0xF00000 */
    *reg(FORMAT7_CSR) = (WIDTH << 16) | HEIGHT;
    *reg(0x600) = 4u << 29;                          /* 30 fps */
    *reg(0x604) = 5u << 29;
    *reg(0x1F28) = (uint32_t)strtoul(setting("PGRFLYCAPTURE_SENSOR", "800000"), NULL, 16);
    *reg(0x1F60) = 0x01020003u;                      /* firmware 1.2.0.3 */
    property(BRIGHTNESS, 0, 0, 255, 0.0f, 6.24f);
    property(1, 0, 0, 1023, -7.6f, 2.4f);            /* auto exposure */
    property(3, 0, 0, 1023, 0.0f, 1023.0f);          /* white balance */
    property(SHUTTER, 4095, 1, 4095, 0.02f, 0.0f);   /* its longest: the frame period */
    property(GAIN, 16, 16, 1023, 0.0f, 24.0f);
    property(15, 480, 0, 511, 1.875f, 60.0f);        /* frame rate */
}

static Property *property_of(int id)
{
    if (id < 0 || id >= PROPERTIES || (!properties[id].onOff && !properties[id].max))
        return NULL;
    if (id == SHUTTER)
        properties[id].absMax = (float)(1000.0 / frame_rate());
    return &properties[id];
}

static float absolute(const Property *p)
{
    return p->absMin + (p->absMax - p->absMin) * (p->value - p->min) / (float)(p->max - p->min);
}

static Context *context_of(void *handle)
{
    return handle;
}

/* The format that a start takes: the fixed video mode that registers 0x604 and 0x608 name, or Format7. */
static void current_format(uint32_t *width, uint32_t *height, int *bytes, int *videoMode)
{
    if (*reg(0x608) >> 29 == 7) {
        *width = format7.width;
        *height = format7.height;
        *bytes = format7.pixelFormat == MONO8 ? 1 : 2;
        *videoMode = VIDEOMODE_CUSTOM;
    } else {
        *width = WIDTH;
        *height = HEIGHT;
        *videoMode = *reg(0x604) >> 29 == 6 ? VIDEOMODE_640x480Y16 : VIDEOMODE_640x480Y8;
        *bytes = *videoMode == VIDEOMODE_640x480Y16 ? 2 : 1;
    }
}

/* The largest isochronous packet of a format at a rate: one frame's bytes spread over 8000 cycles a second. */
static uint32_t packet_bytes(uint32_t width, uint32_t height, int bytes, double rate)
{
    return (uint32_t)ceil(width * height * bytes * rate / 8000.0);
}

static uint32_t bus_packet_limit(void)
{
    int speed = atoi(setting("PGRFLYCAPTURE_BUS_SPEED", "3"));
    return speed >= 0 && speed <= 5 ? 512u << speed : 4096u;
}

/* flycapture* (PGRFlyCapture_v100.dll) */

int flycaptureCreateContext(void **context)
{
    *context = calloc(1, sizeof(Context));
    power_on();
    return *context ? FC_OK : FC_FAILED;
}

int flycaptureDestroyContext(void *context)
{
    if (!context)
        return FC_INVALID_CONTEXT;
    free(context);
    return FC_OK;
}

int flycaptureBusCameraCount(uint32_t *count)
{
    *count = 1;
    return FC_OK;
}

int flycaptureBusEnumerateCamerasEx(InfoEx *info, uint32_t *size)
{
    if (*size < 1)
        return FC_INVALID_ARGUMENT;
    const char *model = setting("PGRFLYCAPTURE_MODEL", "Grasshopper GRAS-03K2M");
    memset(info, 0, sizeof *info);
    info->serialNumber = serial_number();
    info->cameraModel = strstr(model, "Grasshopper") ? MODEL_GRASSHOPPER : strstr(model, "Scorpion") ? MODEL_SCORPION
                      : strstr(model, "Firefly MV") ? MODEL_FIREFLY_MV : MODEL_DRAGONFLY;
    strncpy(info->modelName, model, sizeof info->modelName - 1);
    strcpy(info->vendorName, "Stand-in");
    strcpy(info->sensorInfo, "640 x 480 CCD");
    info->maxBusSpeed = SPEED_S800;
    *size = 1;
    return FC_OK;
}

int flycaptureInitialize(void *context, uint32_t busIndex)
{
    if (!context)
        return FC_INVALID_CONTEXT;
    if (busIndex != 0)
        return FC_INVALID_ARGUMENT;
    context_of(context)->initialized = 1;
    return FC_OK;
}

/* The caller's buffers are not needed: each grab hands over the camera's own frame. */
int flycaptureInitializePlus(void *context, uint32_t busIndex, uint32_t buffers, void *bufferArray)
{
    return flycaptureInitialize(context, busIndex);
}

int flycaptureGetBusSpeed(void *context, int *asyncSpeed, int *isochSpeed)
{
    if (!context)
        return FC_INVALID_CONTEXT;
    *asyncSpeed = *isochSpeed = atoi(setting("PGRFLYCAPTURE_BUS_SPEED", "3"));
    return FC_OK;
}

/* The packet-info rates count 1.875 fps doubled, with an unused value between 30 and 60 fps. */
int flycaptureGetPacketInfo(void *context, int videoMode, int rate, PacketInfo *info)
{
    if (!context)
        return FC_INVALID_CONTEXT;
    if ((videoMode != VIDEOMODE_640x480Y8 && videoMode != VIDEOMODE_640x480Y16) || rate < 0 || rate == 5 || rate > 8)
        return FC_INVALID_ARGUMENT;
    memset(info, 0, sizeof *info);
    info->maxSizeBytes = packet_bytes(WIDTH, HEIGHT, videoMode == VIDEOMODE_640x480Y16 ? 2 : 1, 1.875 * (1 << (rate < 5 ? rate : rate - 1)));
    info->minSizeBytes = 4;
    return FC_OK;
}

int flycaptureGetCameraRegister(void *context, uint32_t address, uint32_t *value)
{
    if (!context)
        return FC_INVALID_CONTEXT;
    uint32_t *r = reg(address);
    if (!r)
        return FC_FAILED;
    *value = *r;
    return FC_OK;
}

int flycaptureSetCameraRegister(void *context, uint32_t address, uint32_t value)
{
    if (!context)
        return FC_INVALID_CONTEXT;
    uint32_t *r = reg(address);
    if (!r)
        return FC_FAILED;
    *r = value;
    return FC_OK;
}

/* Blocks are addressed in full (0xFFFF, CSR base + offset) and counted in quadlets. */
int flycaptureReadRegisterBlock(void *context, uint16_t high, uint32_t low, uint32_t *buffer, uint32_t quadlets)
{
    for (uint32_t i = 0; i < quadlets; i++)
        if (flycaptureGetCameraRegister(context, low - CSR_BASE + i * 4, &buffer[i]) != FC_OK)
            return FC_FAILED;
    return context ? FC_OK : FC_INVALID_CONTEXT;
}

int flycaptureWriteRegisterBlock(void *context, uint16_t high, uint32_t low, const uint32_t *buffer, uint32_t quadlets)
{
    for (uint32_t i = 0; i < quadlets; i++)
        if (flycaptureSetCameraRegister(context, low - CSR_BASE + i * 4, buffer[i]) != FC_OK)
            return FC_FAILED;
    return context ? FC_OK : FC_INVALID_CONTEXT;
}

int flycaptureGetCameraPropertyEx(void *context, int id, int *onePush, int *onOff, int *autoMode, int *valueA, int *valueB)
{
    Property *p = property_of(id);
    if (!context)
        return FC_INVALID_CONTEXT;
    if (!p)
        return FC_INVALID_ARGUMENT;
    *onePush = 0;
    *onOff = p->onOff;
    *autoMode = p->autoMode;
    *valueA = p->value;
    *valueB = 0;
    return FC_OK;
}

int flycaptureSetCameraPropertyEx(void *context, int id, int onePush, int onOff, int autoMode, int valueA, int valueB)
{
    Property *p = property_of(id);
    if (!context)
        return FC_INVALID_CONTEXT;
    if (!p || valueA < p->min || valueA > p->max)
        return FC_INVALID_ARGUMENT;
    p->onOff = onOff;
    p->autoMode = autoMode;
    p->value = valueA;
    return FC_OK;
}

int flycaptureGetCameraProperty(void *context, int id, int *valueA, int *valueB, int *autoMode)
{
    int onePush, onOff;
    return flycaptureGetCameraPropertyEx(context, id, &onePush, &onOff, autoMode, valueA, valueB);
}

int flycaptureSetCameraProperty(void *context, int id, int valueA, int valueB, int autoMode)
{
    Property *p = property_of(id);
    return flycaptureSetCameraPropertyEx(context, id, 0, p ? p->onOff : 0, autoMode, valueA, valueB);
}

int flycaptureGetCameraPropertyRangeEx(void *context, int id, int *present, int *onePush, int *readOut, int *onOff,
                                       int *autoMode, int *manual, int *min, int *max)
{
    Property *p = property_of(id);
    if (!context)
        return FC_INVALID_CONTEXT;
    *present = p != NULL;
    *onePush = 0;
    *readOut = *onOff = *autoMode = *manual = 1;
    *min = p ? p->min : 0;
    *max = p ? p->max : 0;
    return p ? FC_OK : FC_INVALID_ARGUMENT;
}

int flycaptureGetCameraAbsPropertyRange(void *context, int id, int *present, float *min, float *max,
                                        const char **units, const char **unitAbbr)
{
    Property *p = property_of(id);
    if (!context)
        return FC_INVALID_CONTEXT;
    *present = p != NULL;
    *min = p ? p->absMin : 0;
    *max = p ? p->absMax : 0;
    *units = *unitAbbr = NULL;
    return p ? FC_OK : FC_INVALID_ARGUMENT;
}

int flycaptureGetCameraAbsProperty(void *context, int id, float *value)
{
    Property *p = property_of(id);
    if (!context)
        return FC_INVALID_CONTEXT;
    if (!p)
        return FC_INVALID_ARGUMENT;
    *value = absolute(p);
    return FC_OK;
}

/* An absolute value is held as the nearest raw step: the camera reads back what it can take. */
int flycaptureSetCameraAbsPropertyEx(void *context, int id, int onePush, int onOff, int autoMode, float value)
{
    Property *p = property_of(id);
    if (!context)
        return FC_INVALID_CONTEXT;
    if (!p || value < p->absMin - 1e-4f || value > p->absMax + 1e-4f)
        return FC_INVALID_ARGUMENT;
    p->value = p->min + (int)lroundf((value - p->absMin) / (p->absMax - p->absMin) * (p->max - p->min));
    p->onOff = onOff;
    p->autoMode = autoMode;
    return FC_OK;
}

int flycaptureSetCameraAbsProperty(void *context, int id, float value)
{
    return flycaptureSetCameraAbsPropertyEx(context, id, 0, 1, 0, value);
}

/* The trigger's and strobe's settings stand in registers 0x830 and 0x1500, as the camera keeps them. */
int flycaptureSetTrigger(void *context, int onOff, int polarity, int source, int mode, int parameter)
{
    return flycaptureSetCameraRegister(context, 0x830, (onOff ? 1u << 25 : 0) | (polarity ? 1u << 24 : 0) | (mode & 15) << 16 | (parameter & 0xFFF));
}

int flycaptureSetStrobe(void *context, int source, int onOff, int polarityActiveLow, int delay, int duration)
{
    if (source < 0 || source > 3)
        return FC_INVALID_ARGUMENT;
    return flycaptureSetCameraRegister(context, 0x1500 + source * 4, (onOff ? 1u << 25 : 0) | (polarityActiveLow ? 0 : 1u << 24) | (delay & 0xFFF) << 12 | (duration & 0xFFF));
}

int flycaptureQueryCustomImageEx(void *context, uint32_t mode, int *available, uint32_t *maxWidth, uint32_t *maxHeight,
                                 uint32_t *pixelUnitH, uint32_t *pixelUnitV, uint32_t *offsetUnitH, uint32_t *offsetUnitV,
                                 uint32_t *pixelFormats)
{
    if (!context)
        return FC_INVALID_CONTEXT;
    uint32_t binning = mode == 1 ? 2 : 1;
    *available = mode <= 1;
    *maxWidth = *available ? WIDTH / binning : 0;
    *maxHeight = *available ? HEIGHT / binning : 0;
    *pixelUnitH = *pixelUnitV = *offsetUnitH = *offsetUnitV = *available ? 4 : 0;
    *pixelFormats = *available ? MONO8 | 0x4000000u : 0;
    return FC_OK;
}

/* A start takes the current format (the video mode and rate asked may be "any") and refuses one whose packets
 * the bus can't carry at the current frame rate. */
int flycaptureStart(void *context, int videoMode, int rate)
{
    Context *c = context_of(context);
    uint32_t width, height;
    int bytes, current;
    if (!c)
        return FC_INVALID_CONTEXT;
    if (!c->initialized)
        return FC_NOT_INITIALIZED;
    if (c->started)
        return FC_ALREADY_STARTED;
    current_format(&width, &height, &bytes, &current);
    if (videoMode != VIDEOMODE_ANY && videoMode != current)
        return FC_INVALID_MODE;
    if (packet_bytes(width, height, bytes, frame_rate()) > bus_packet_limit())
        return FC_MAX_BANDWIDTH_EXCEEDED;
    c->started = 1;
    next_frame = now_ms();
    return FC_OK;
}

int flycaptureStop(void *context)
{
    Context *c = context_of(context);
    if (!c)
        return FC_INVALID_CONTEXT;
    if (!c->started)
        return FC_NOT_STARTED;
    c->started = 0;
    return FC_OK;
}

int flycaptureGrabImage2(void *context, Image *image)
{
    Context *c = context_of(context);
    uint32_t width, height;
    int bytes, videoMode;
    if (!c)
        return FC_INVALID_CONTEXT;
    if (!c->started)
        return FC_NOT_STARTED;
    current_format(&width, &height, &bytes, &videoMode);
    double wait = next_frame - now_ms();
    if (wait > 0) {
        struct timespec t = { (time_t)(wait / 1e3), (long)(fmod(wait, 1e3) * 1e6) };
        nanosleep(&t, NULL);
    }
    next_frame = (wait > 0 ? next_frame : now_ms()) + 1e3 / frame_rate();
    frame = realloc(frame, (size_t)WIDTH * HEIGHT * 2);
    /* 16 bit pixels carry the 12 bit converter's values, little-endian once register 0x1048 says so. */
    int little = *reg(0x1048) >> 31;
    for (uint32_t y = 0; y < height; y++)
        for (uint32_t x = 0; x < width; x++) {
            uint32_t value = x + frames, i = y * width + x;
            if (bytes == 1)
                frame[i] = (uint8_t)value;
            else {
                frame[2 * i + !little] = (uint8_t)(value & 0xFFF);
                frame[2 * i + little] = (uint8_t)((value & 0xFFF) >> 8);
            }
        }
    memset(image, 0, sizeof *image);
    image->rows = (int32_t)height;
    image->cols = (int32_t)width;
    image->rowInc = (int32_t)(width * bytes);
    image->videoMode = videoMode;
    image->data = frame;
    image->pixelFormat = bytes == 1 ? MONO8 : 0x4000000u;
    image->timeStamp.seconds = frames;
    frames++;
    return FC_OK;
}

/* fc2* (FlyCapture2_C_v100.dll): the camera by serial number, and its Format7 settings */

int fc2CreateContext(void **context) { return flycaptureCreateContext(context) == FC_OK ? FC2_OK : 1; }

int fc2DestroyContext(void *context) { return flycaptureDestroyContext(context) == FC_OK ? FC2_OK : FC2_INVALID_PARAMETER; }

int fc2GetCameraFromSerialNumber(void *context, uint32_t serial, uint32_t guid[4])
{
    if (!context)
        return FC2_INVALID_PARAMETER;
    if (serial != serial_number())
        return FC2_NOT_FOUND;
    guid[0] = serial;
    guid[1] = guid[2] = guid[3] = 0;
    return FC2_OK;
}

int fc2Connect(void *context, const uint32_t guid[4])
{
    if (!context)
        return FC2_INVALID_PARAMETER;
    if (guid[0] != serial_number())
        return FC2_NOT_FOUND;
    context_of(context)->connected = 1;
    return FC2_OK;
}

int fc2GetFormat7Configuration(void *context, ImageSettings *settings, uint32_t *packetSize, float *percentage)
{
    if (!context || !context_of(context)->connected)
        return FC2_INVALID_PARAMETER;
    *settings = format7;
    *packetSize = packet_bytes(format7.width, format7.height, format7.pixelFormat == MONO8 ? 1 : 2, frame_rate());
    *percentage = 100.0f * *packetSize / bus_packet_limit();
    return FC2_OK;
}

static int valid(const ImageSettings *s)
{
    uint32_t binning = s->mode == 1 ? 2 : 1;
    return (s->mode == 0 || s->mode == 1) && s->width > 0 && s->height > 0 && s->width % 4 == 0 && s->height % 4 == 0 &&
           s->offsetX % 4 == 0 && s->offsetY % 4 == 0 && s->offsetX + s->width <= WIDTH / binning &&
           s->offsetY + s->height <= HEIGHT / binning && (s->pixelFormat == MONO8 || s->pixelFormat == 0x4000000u);
}

int fc2ValidateFormat7Settings(void *context, const ImageSettings *settings, int *settingsAreValid, Format7PacketInfo *packetInfo)
{
    if (!context || !context_of(context)->connected)
        return FC2_INVALID_PARAMETER;
    *settingsAreValid = valid(settings);
    packetInfo->maxBytesPerPacket = bus_packet_limit();
    packetInfo->unitBytesPerPacket = 4;
    packetInfo->recommendedBytesPerPacket = bus_packet_limit();
    return FC2_OK;
}

int fc2GetFormat7Info(void *context, Format7Info *info, int *supported)
{
    if (!context || !context_of(context)->connected)
        return FC2_INVALID_PARAMETER;
    uint32_t binning = info->mode == 1 ? 2 : 1;
    *supported = info->mode <= 1;
    info->maxWidth = *supported ? WIDTH / binning : 0;
    info->maxHeight = *supported ? HEIGHT / binning : 0;
    info->offsetHStepSize = info->offsetVStepSize = info->imageHStepSize = info->imageVStepSize = 4;
    info->pixelFormatBitField = MONO8 | 0x4000000u;
    info->maxPacketSize = bus_packet_limit();
    return FC2_OK;
}

/* Setting a Format7 configuration puts the camera into Format7, in that mode. */
int fc2SetFormat7ConfigurationPacket(void *context, const ImageSettings *settings, uint32_t packetSize)
{
    if (!context || !context_of(context)->connected)
        return FC2_INVALID_PARAMETER;
    if (!valid(settings) || packetSize == 0 || packetSize > bus_packet_limit())
        return FC2_INVALID_SETTINGS;
    format7 = *settings;
    *reg(0x608) = 7u << 29;
    *reg(0x604) = (uint32_t)settings->mode << 29;
    return FC2_OK;
}

/* No camera arrives or leaves here: a callback is held, never called. */
int fc2RegisterCallback(void *context, void *callback, int type, void *param, void **handle)
{
    if (!context || type < 0 || type > 2)
        return FC2_INVALID_PARAMETER;
    *handle = callback;
    return FC2_OK;
}

int fc2UnregisterCallback(void *context, void *handle) { return context && handle ? FC2_OK : FC2_INVALID_PARAMETER; }
