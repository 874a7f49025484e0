/* Stand-in for LUCAMAPI.dll, the Quabevel cameras' SDK, which this machine lacks: the entry points that
 * 046's QuabevelCameraAPI calls, over one camera. The camera is there while LUCAMAPI_SERIAL names its
 * serial number; LUCAMAPI_CAMERA_ID gives its model id in hex (602 when unset). Its sensor is
 * 1280 x 1024; properties, registers, outputs and its user memory hold what was set; video and fast
 * frames are of the format set, filled with a ramp that moves on with each frame. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t firmware, fpga, api, driver, serialnumber, reserved; } LUCAM_VERSION;
typedef struct
{
    uint32_t xOffset, yOffset, width, height, pixelFormat;
    uint16_t subSampleX, flagsX, subSampleY, flagsY;
} LUCAM_FRAME_FORMAT;

/* The error codes of the wrapper's LucamCameraError that this camera reports. */
enum { NO_ERROR = 0, NO_SUCH_INDEX = 1, INVALID_PIXEL_FORMAT = 3, SUBSAMPLING_ZERO = 4,
       INVALID_FRAME_FORMAT = 9, NOT_RUNNING = 14, CAMERA_NOT_FOUND = 18, PROPERTY_UNKNOWN = 20,
       PROPERTY_UNSUPPORTED = 21, PARAMETER_NOT_WITHIN_BOUNDARIES = 32 };

/* The property ids of the wrapper's LucamCameraProperties that have a range or a set value here. */
enum { PROP_EXPOSURE = 20, PROP_GAIN = 40, PROP_GAIN_RED = 41, PROP_MAX_WIDTH = 81, PROP_MAX_HEIGHT = 82,
       PROP_BLACK_LEVEL = 86, PROPERTY_COUNT = 512 };

#define SENSOR_WIDTH 1280
#define SENSOR_HEIGHT 1024
#define MEMORY_SIZE 0x10000

static const float frame_rates[] = { 3.75f, 7.5f, 15.0f, 30.0f };

static struct
{
    int open, streaming, fast_frames;
    uint32_t last_error, frame_count;
    LUCAM_FRAME_FORMAT format;
    float frame_rate;
    float values[PROPERTY_COUNT];
    int32_t flags[PROPERTY_COUNT];
    int32_t registers[256];
    uint8_t gpo, memory[MEMORY_SIZE];
    int initialized;
} camera;

static const char *serial(void)
{
    const char *value = getenv("LUCAMAPI_SERIAL");
    return value != NULL && *value != '\0' ? value : NULL;
}

static void initialize(void)
{
    LUCAM_FRAME_FORMAT full = { 0, 0, SENSOR_WIDTH, SENSOR_HEIGHT, 0, 1, 0, 1, 0 };
    if (camera.initialized) return;
    camera.initialized = 1;
    camera.format = full;
    camera.frame_rate = 15.0f;
    camera.values[PROP_EXPOSURE] = 10.0f;
    camera.values[PROP_GAIN] = camera.values[PROP_GAIN_RED] = 1.0f;
    camera.values[PROP_MAX_WIDTH] = SENSOR_WIDTH;
    camera.values[PROP_MAX_HEIGHT] = SENSOR_HEIGHT;
    memset(camera.memory, 0xFF, MEMORY_SIZE);
}

/* Every call but the enumeration takes the handle that LucamCameraOpen gave. */
static int check(void *camera_handle)
{
    if (camera_handle == &camera && camera.open) return 1;
    camera.last_error = CAMERA_NOT_FOUND;
    return 0;
}

static int fail(uint32_t error)
{
    camera.last_error = error;
    return 0;
}

int32_t LucamNumCameras(void) { return serial() != NULL ? 1 : 0; }

int32_t LucamEnumCameras(LUCAM_VERSION *versions, uint32_t count)
{
    LUCAM_VERSION version = { 0x01000000, 0x01000000, 0x05000000, 0x05000000, 0, 0 };
    if (serial() == NULL || count < 1) return 0;
    version.serialnumber = (uint32_t)strtoul(serial(), NULL, 10);
    versions[0] = version;
    return 1;
}

void *LucamCameraOpen(uint32_t index)
{
    if (serial() == NULL || index != 1) { camera.last_error = NO_SUCH_INDEX; return NULL; }
    initialize();
    camera.open = 1;
    return &camera;
}

int32_t LucamCameraClose(void *h)
{
    if (!check(h)) return 0;
    camera.open = camera.streaming = camera.fast_frames = 0;
    return 1;
}

int32_t LucamCameraReset(void *h) { return check(h); }

int32_t LucamQueryVersion(void *h, LUCAM_VERSION *version)
{
    if (!check(h)) return 0;
    return LucamEnumCameras(version, 1);
}

int32_t LucamGetCameraId(void *h, intptr_t *id)
{
    const char *value = getenv("LUCAMAPI_CAMERA_ID");
    if (!check(h)) return 0;
    *id = (intptr_t)strtoul(value != NULL && *value != '\0' ? value : "602", NULL, 16);
    return 1;
}

int32_t LucamGetProperty(void *h, int32_t property, float *value, int32_t *flags)
{
    if (!check(h)) return 0;
    if (property < 0 || property >= PROPERTY_COUNT) return fail(PROPERTY_UNKNOWN);
    *value = camera.values[property];
    *flags = camera.flags[property];
    return 1;
}

int32_t LucamSetProperty(void *h, int32_t property, float value, int32_t flags)
{
    if (!check(h)) return 0;
    if (property < 0 || property >= PROPERTY_COUNT) return fail(PROPERTY_UNKNOWN);
    camera.values[property] = value;
    camera.flags[property] = flags;
    return 1;
}

int32_t LucamPropertyRange(void *h, int32_t property, float *min, float *max, float *defaultValue, int32_t *flags)
{
    if (!check(h)) return 0;
    *flags = 0;
    switch (property)
    {
    case PROP_EXPOSURE: *min = 0.1f; *max = 1000.0f; *defaultValue = 10.0f; return 1;
    case PROP_GAIN:
    case PROP_GAIN_RED: *min = 1.0f; *max = 16.0f; *defaultValue = 1.0f; return 1;
    case PROP_BLACK_LEVEL: *min = 0.0f; *max = 255.0f; *defaultValue = 0.0f; return 1;
    default: return fail(PROPERTY_UNSUPPORTED);
    }
}

int32_t LucamReadRegister(void *h, int32_t address, int32_t count, int32_t *value)
{
    if (!check(h)) return 0;
    if (address < 0 || count < 1 || address + count > 256) return fail(PARAMETER_NOT_WITHIN_BOUNDARIES);
    memcpy(value, &camera.registers[address], count * sizeof(int32_t));
    return 1;
}

int32_t LucamWriteRegister(void *h, int32_t address, int32_t count, int32_t *value)
{
    if (!check(h)) return 0;
    if (address < 0 || count < 1 || address + count > 256) return fail(PARAMETER_NOT_WITHIN_BOUNDARIES);
    memcpy(&camera.registers[address], value, count * sizeof(int32_t));
    return 1;
}

uint32_t LucamEnumAvailableFrameRates(void *h, uint32_t count, float *rates)
{
    uint32_t i, total = sizeof frame_rates / sizeof frame_rates[0];
    if (!check(h)) return 0;
    for (i = 0; i < count && i < total; i++) rates[i] = frame_rates[i];
    return total;
}

int32_t LucamGetFormat(void *h, LUCAM_FRAME_FORMAT *format, float *frameRate)
{
    if (!check(h)) return 0;
    *format = camera.format;
    *frameRate = camera.frame_rate;
    return 1;
}

int32_t LucamSetFormat(void *h, const LUCAM_FRAME_FORMAT *format, float frameRate)
{
    if (!check(h)) return 0;
    if (format->subSampleX == 0 || format->subSampleY == 0) return fail(SUBSAMPLING_ZERO);
    if (format->pixelFormat > 1) return fail(INVALID_PIXEL_FORMAT);
    if (format->width < format->subSampleX || format->height < format->subSampleY
        || format->xOffset + format->width > SENSOR_WIDTH || format->yOffset + format->height > SENSOR_HEIGHT)
        return fail(INVALID_FRAME_FORMAT);
    camera.format = *format;
    if (frameRate > 0) camera.frame_rate = frameRate;
    return 1;
}

int32_t LucamStreamVideoControl(void *h, int32_t mode, void *window)
{
    if (!check(h)) return 0;
    camera.streaming = mode != 0;
    return 1;
}

/* One frame of the current format: width / subsampling by height / subsampling pixels, one byte each
 * in the 8 bit format and two (12 bits used) in the 16 bit one. */
static void fill(uint8_t *data)
{
    uint32_t x, y, width = camera.format.width / camera.format.subSampleX;
    uint32_t height = camera.format.height / camera.format.subSampleY;
    for (y = 0; y < height; y++)
        for (x = 0; x < width; x++)
        {
            uint32_t value = x + y + camera.frame_count;
            if (camera.format.pixelFormat == 0) data[y * width + x] = (uint8_t)value;
            else ((uint16_t *)data)[y * width + x] = (uint16_t)(value & 0xFFF);
        }
    camera.frame_count++;
}

int32_t LucamTakeVideo(void *h, int32_t frames, uint8_t *data)
{
    if (!check(h)) return 0;
    if (!camera.streaming) return fail(NOT_RUNNING);
    while (frames-- > 0) fill(data);
    return 1;
}

int32_t LucamEnableFastFrames(void *h, const void *snapshot)
{
    if (!check(h)) return 0;
    camera.fast_frames = 1;
    return 1;
}

int32_t LucamTakeFastFrame(void *h, uint8_t *data)
{
    if (!check(h)) return 0;
    if (!camera.fast_frames) return fail(NOT_RUNNING);
    fill(data);
    return 1;
}

int32_t LucamCancelTakeFastFrame(void *h) { return check(h); }

int32_t LucamDisableFastFrames(void *h)
{
    if (!check(h)) return 0;
    camera.fast_frames = 0;
    return 1;
}

int32_t LucamTriggerFastFrame(void *h) { return check(h); }

int32_t LucamPermanentBufferRead(void *h, uint8_t *buffer, int32_t offset, int32_t length)
{
    if (!check(h)) return 0;
    if (offset < 0 || length < 0 || offset + length > MEMORY_SIZE) return fail(PARAMETER_NOT_WITHIN_BOUNDARIES);
    memcpy(buffer, camera.memory + offset, length);
    return 1;
}

int32_t LucamPermanentBufferWrite(void *h, const uint8_t *buffer, int32_t offset, int32_t length)
{
    if (!check(h)) return 0;
    if (offset < 0 || length < 0 || offset + length > MEMORY_SIZE) return fail(PARAMETER_NOT_WITHIN_BOUNDARIES);
    memcpy(camera.memory + offset, buffer, length);
    return 1;
}

int32_t LucamGetTruePixelDepth(void *h, uint32_t *depth)
{
    if (!check(h)) return 0;
    *depth = 12;
    return 1;
}

uint32_t LucamGetLastErrorForCamera(void *h) { return camera.last_error; }

/* The camera is never removed, so the event registered for it is never signalled. */
void *LucamRegisterEventNotification(void *h, uint32_t event, void *eventHandle)
{
    return check(h) ? eventHandle : NULL;
}

int32_t LucamUnregisterEventNotification(void *h, void *registration) { return check(h); }

int32_t LucamGpioConfigure(void *h, uint8_t enable) { return check(h); }

int32_t LucamGpoSelect(void *h, uint8_t enable) { return check(h); }

int32_t LucamGpioRead(void *h, uint8_t *gpo, uint8_t *gpi)
{
    if (!check(h)) return 0;
    *gpo = camera.gpo;
    *gpi = 0;
    return 1;
}

int32_t LucamGpioWrite(void *h, uint8_t gpo)
{
    if (!check(h)) return 0;
    camera.gpo = gpo;
    return 1;
}
