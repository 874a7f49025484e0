/* Stand-in for SPAPIDLL.dll, the SP cameras' SDK, which this machine lacks: the entry points that the SP
 * plug-in's SPCameraAPI (115) calls, over one camera on the bus. The camera is there while
 * SPAPIDLL_SERIAL names its serial number; SPAPIDLL_MODEL names its model (SP620U when unset), whose
 * sensor is 1600 x 1200 (640 x 480 for the SP503U). It offers the 8 and 12 bit video modes that fit its
 * sensor at 1.875 to 60 frames a second, and custom images within it; shutter (0.05 ms a step), gain
 * (0.1 dB a step), brightness, trigger and user area hold what was set. A grab fills the buffer with a
 * ramp that moves on with each frame: a byte a pixel, or 12 bit pixels packed two in three bytes
 * (high bits first), which Unpack12 spreads into 16 bit words. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* The wrapper's SPCaptureError codes that this camera returns. */
enum { SP_OK = 0, SP_INVALID_ARGUMENT = 2, SP_INVALID_CONTEXT = 3, SP_NOT_IMPLEMENTED = 4,
       SP_COULD_NOT_OPEN_DEVICE_HANDLE = 11, SP_NOT_INITIALIZED = 14, SP_NOT_STARTED = 15,
       SP_INVALID_MODE = 18, SP_BUFFER_SIZE = 22, SP_NULL_POINTER = 26 };
/* The wrapper's SPCustomValidation codes. */
enum { CUSTOM_OK = 0, CUSTOM_INVALID_NUMBER_OF_BITS = 2, CUSTOM_BOUNDARY_ERROR = 3, CUSTOM_ROI_TOO_LARGE = 4 };
/* The wrapper's SPCaptureVideoMode for a custom image, and its pixel formats (8 and 12 bits). */
enum { MODE_CUSTOM = 41, FORMAT_Y8 = 0, FORMAT_Y12 = 1, RATE_COUNT = 6 };

typedef struct { int32_t rows, cols, rowInc, videoMode; uint32_t cycleCount; uint8_t *data; int32_t dataSize; } SP_IMAGE;
typedef struct
{
    uint32_t serial; char model[256]; char license[32];
    int32_t type, model_id; uint32_t features; int32_t hw, fpga, cypress, ccd;
} SP_INFO;
typedef void (*SP_CALLBACK)(void *param, int32_t message, uint32_t value);

/* The video modes of the wrapper's SPCaptureVideoMode, by their number: width, height and bits. */
static const int32_t modes[][3] = {
    { 320, 240, 8 }, { 640, 480, 8 }, { 800, 100, 8 }, { 800, 300, 8 }, { 800, 600, 8 }, { 1024, 768, 8 },
    { 1280, 960, 8 }, { 1280, 1024, 8 }, { 1360, 1024, 8 }, { 1600, 100, 8 }, { 1600, 300, 8 }, { 1600, 600, 8 },
    { 1600, 1200, 8 }, { 640, 480, 16 }, { 800, 600, 16 }, { 1024, 768, 16 }, { 1280, 960, 16 }, { 1360, 1024, 16 },
    { 1600, 1200, 16 }, { 320, 240, 12 }, { 640, 480, 12 }, { 800, 100, 12 }, { 800, 300, 12 }, { 800, 600, 12 },
    { 1024, 768, 12 }, { 1280, 960, 12 }, { 1280, 1024, 12 }, { 1360, 1024, 12 }, { 1600, 100, 12 },
    { 1600, 300, 12 }, { 1600, 600, 12 }, { 1600, 1200, 12 } };
#define MODE_COUNT (int32_t)(sizeof modes / sizeof modes[0])

static struct
{
    int initialized, started;
    int32_t mode, rate, width, height, bits;
    int32_t shutter, gain, brightness;
    uint32_t trigger[5];
    int32_t triggerDelay, strobeDelay;
    uint32_t frame_count;
    uint8_t user_area[256];
    SP_CALLBACK callback;
} camera = { 0, 0, 1, 4, 640, 480, 8, 200, 21, 0 };

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value != NULL && *value != '\0' ? value : fallback;
}

static const char *model(void) { return setting("SPAPIDLL_MODEL", "SP620U"); }
static int32_t sensor_width(void) { return strcmp(model(), "SP503U") == 0 ? 640 : 1600; }
static int32_t sensor_height(void) { return strcmp(model(), "SP503U") == 0 ? 480 : 1200; }

static int32_t check(void *context)
{
    if (context != &camera) return SP_INVALID_CONTEXT;
    return camera.initialized ? SP_OK : SP_NOT_INITIALIZED;
}

int32_t bsusbcaptureBusCameraCount(uint32_t *count)
{
    *count = setting("SPAPIDLL_SERIAL", NULL) != NULL ? 1 : 0;
    return SP_OK;
}

static void information(SP_INFO *info)
{
    memset(info, 0, sizeof *info);
    info->serial = (uint32_t)strtoul(setting("SPAPIDLL_SERIAL", "0"), NULL, 10);
    strcpy(info->model, "SPCAM ");
    strncat(info->model, model(), sizeof info->model - 7);
    info->model_id = atoi(model() + 2);
    info->hw = info->fpga = info->cypress = info->ccd = 1;
}

int32_t bsusbcaptureBusEnumerateCameras(SP_INFO *infos, uint32_t *count)
{
    uint32_t present;
    bsusbcaptureBusCameraCount(&present);
    if (*count > present) *count = present;
    if (*count > 0) information(&infos[0]);
    return SP_OK;
}

int32_t bsusbcaptureCreateContext(void **context)
{
    *context = &camera;
    return SP_OK;
}

int32_t bsusbcaptureDestroyContext(void *context)
{
    if (context != &camera) return SP_INVALID_CONTEXT;
    camera.initialized = camera.started = 0;
    camera.callback = NULL;
    return SP_OK;
}

int32_t bsusbcaptureInitialize(void *context, uint32_t serial)
{
    const char *present = setting("SPAPIDLL_SERIAL", NULL);
    if (context != &camera) return SP_INVALID_CONTEXT;
    if (present == NULL || strtoul(present, NULL, 10) != serial) return SP_COULD_NOT_OPEN_DEVICE_HANDLE;
    camera.initialized = 1;
    return SP_OK;
}

/* The callback is told of the camera's removal and return, which never happen here. */
int32_t bsusbcaptureModifyCallback(void *context, SP_CALLBACK callback, void *param, int32_t add)
{
    int32_t result = check(context);
    if (result == SP_OK) camera.callback = add ? callback : NULL;
    return result;
}

int32_t bsusbcaptureGetCameraInformation(void *context, SP_INFO *info)
{
    int32_t result = check(context);
    if (result == SP_OK) information(info);
    return result;
}

int32_t bsusbcaptureCameraStarted(void *context) { return check(context) == SP_OK && camera.started; }

static int supported(int32_t mode, int32_t rate)
{
    return mode >= 0 && mode < MODE_COUNT && modes[mode][2] != 16 && rate >= 0 && rate < RATE_COUNT
        && modes[mode][0] <= sensor_width() && modes[mode][1] <= sensor_height();
}

int32_t bsusbcaptureCheckVideoMode(void *context, int32_t mode, int32_t rate, int32_t *isSupported)
{
    int32_t result = check(context);
    if (result == SP_OK) *isSupported = supported(mode, rate);
    return result;
}

int32_t bsusbcaptureGetCurrentVideoMode(void *context, int32_t *mode, int32_t *rate)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    *mode = camera.mode;
    *rate = camera.rate;
    return SP_OK;
}

int32_t bsusbcaptureSetCurrentVideoMode(void *context, int32_t mode, int32_t rate)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    if (!supported(mode, rate)) return SP_INVALID_MODE;
    camera.mode = mode;
    camera.rate = rate;
    camera.width = modes[mode][0];
    camera.height = modes[mode][1];
    camera.bits = modes[mode][2];
    return SP_OK;
}

static int32_t validate(uint32_t left, uint32_t top, uint32_t width, uint32_t height, uint32_t binning, int32_t format, int32_t *validation)
{
    uint32_t factor = binning == 0 ? 1 : 2;
    if (format != FORMAT_Y8 && format != FORMAT_Y12) *validation = CUSTOM_INVALID_NUMBER_OF_BITS;
    else if (width == 0 || height == 0 || width * factor > (uint32_t)sensor_width() || height * factor > (uint32_t)sensor_height())
        *validation = CUSTOM_ROI_TOO_LARGE;
    else if ((left + width) * factor > (uint32_t)sensor_width() || (top + height) * factor > (uint32_t)sensor_height())
        *validation = CUSTOM_BOUNDARY_ERROR;
    else *validation = CUSTOM_OK;
    return *validation == CUSTOM_OK;
}

int32_t bsusbcaptureCheckCustomImage(void *context, uint32_t left, uint32_t top, uint32_t width, uint32_t height,
                                     uint32_t binning, int32_t format, int32_t rate, int32_t *validation)
{
    int32_t result = check(context);
    if (result == SP_OK) validate(left, top, width, height, binning, format, validation);
    return result;
}

int32_t bsusbcaptureSetCurrentCustomImage(void *context, uint32_t left, uint32_t top, uint32_t width, uint32_t height,
                                          uint32_t binning, int32_t format, int32_t rate, int32_t *validation)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    if (!validate(left, top, width, height, binning, format, validation)) return SP_OK;
    camera.mode = MODE_CUSTOM;
    camera.width = (int32_t)width;
    camera.height = (int32_t)height;
    camera.bits = format == FORMAT_Y8 ? 8 : 12;
    return SP_OK;
}

/* The photo trigger's set-up (background subtraction) is not offered. */
int32_t bsusbcaptureStartCustomImage(void *context, uint32_t mode, uint32_t left, uint32_t top, uint32_t width, uint32_t height, float bandwidth)
{
    int32_t result = check(context);
    return result == SP_OK ? SP_NOT_IMPLEMENTED : result;
}

int32_t bsusbcaptureStart(void *context)
{
    int32_t result = check(context);
    if (result == SP_OK) camera.started = 1;
    return result;
}

int32_t bsusbcaptureStop(void *context)
{
    int32_t result = check(context);
    if (result == SP_OK) camera.started = 0;
    return result;
}

int32_t bsusbcaptureGrabImage(void *context, SP_IMAGE *image)
{
    int32_t x, y, rowInc = camera.bits == 8 ? camera.width : camera.width * 3 / 2;
    int32_t result = check(context);
    if (result != SP_OK) return result;
    if (!camera.started) return SP_NOT_STARTED;
    image->rows = camera.height;
    image->cols = camera.width;
    image->rowInc = rowInc;
    image->videoMode = camera.mode;
    image->cycleCount = camera.frame_count;
    if (image->data == NULL) { image->dataSize = rowInc * camera.height; return SP_OK; }
    if (image->dataSize < rowInc * camera.height) return SP_BUFFER_SIZE;
    image->dataSize = rowInc * camera.height;
    for (y = 0; y < camera.height; y++)
        for (x = 0; x < camera.width; x++)
        {
            uint32_t value = (uint32_t)(x + y) + camera.frame_count;
            uint8_t *row = image->data + y * rowInc;
            if (camera.bits == 8) row[x] = (uint8_t)value;
            else if (x % 2 == 0)
            {
                row[x / 2 * 3] = (uint8_t)((value & 0xFFF) >> 4);
                row[x / 2 * 3 + 1] = (uint8_t)((value & 0xF) << 4);
            }
            else
            {
                row[x / 2 * 3 + 1] |= (uint8_t)((value & 0xFFF) >> 8);
                row[x / 2 * 3 + 2] = (uint8_t)value;
            }
        }
    camera.frame_count++;
    return SP_OK;
}

/* Two 12 bit pixels in three bytes become two 16 bit words; from the end, so that the destination
 * may be the source. */
int32_t bsusbcaptureUnpack12(const uint8_t *source, int32_t sourceSize, uint16_t *destination, int32_t *destinationSize)
{
    int32_t pairs = sourceSize / 3, i;
    if (source == NULL || destination == NULL) return SP_NULL_POINTER;
    if (*destinationSize < pairs * 4) return SP_BUFFER_SIZE;
    for (i = pairs - 1; i >= 0; i--)
    {
        uint8_t b0 = source[3 * i], b1 = source[3 * i + 1], b2 = source[3 * i + 2];
        destination[2 * i + 1] = (uint16_t)(((b1 & 0xF) << 8) | b2);
        destination[2 * i] = (uint16_t)((b0 << 4) | (b1 >> 4));
    }
    *destinationSize = pairs * 4;
    return SP_OK;
}

static int32_t range(void *context, int32_t *min, int32_t *max, int32_t *dflt, int32_t *automatic, int32_t low, int32_t high, int32_t start)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    *min = low;
    *max = high;
    *dflt = start;
    *automatic = 0;
    return SP_OK;
}

int32_t bsusbcaptureGetCameraShutterRange(void *c, int32_t *min, int32_t *max, int32_t *d, int32_t *a) { return range(c, min, max, d, a, 1, 20000, 200); }
int32_t bsusbcaptureGetCameraGainRange(void *c, int32_t *min, int32_t *max, int32_t *d, int32_t *a) { return range(c, min, max, d, a, 0, 240, 21); }
int32_t bsusbcaptureGetCameraBrightnessRange(void *c, int32_t *min, int32_t *max, int32_t *d, int32_t *a) { return range(c, min, max, d, a, 0, 255, 0); }

static int32_t get(void *context, int32_t *value, int32_t *automatic, int32_t held)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    *value = held;
    *automatic = 0;
    return SP_OK;
}

static int32_t set(void *context, int32_t *held, int32_t value, int32_t low, int32_t high)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    if (value < low || value > high) return SP_INVALID_ARGUMENT;
    *held = value;
    return SP_OK;
}

int32_t bsusbcaptureGetCameraShutter(void *c, int32_t *v, int32_t *a) { return get(c, v, a, camera.shutter); }
int32_t bsusbcaptureGetCameraGain(void *c, int32_t *v, int32_t *a) { return get(c, v, a, camera.gain); }
int32_t bsusbcaptureGetCameraBrightness(void *c, int32_t *v, int32_t *a) { return get(c, v, a, camera.brightness); }
int32_t bsusbcaptureSetCameraShutter(void *c, int32_t v, int32_t a) { return set(c, &camera.shutter, v, 1, 20000); }
int32_t bsusbcaptureSetCameraGain(void *c, int32_t v, int32_t a) { return set(c, &camera.gain, v, 0, 240); }
int32_t bsusbcaptureSetCameraBrightness(void *c, int32_t v, int32_t a) { return set(c, &camera.brightness, v, 0, 255); }

double bsusbcaptureShutterSpeed2Ms(void *context, int32_t shutter) { return shutter * 0.05; }
int32_t bsusbcaptureMs2ShutterSpeed(void *context, double ms) { return (int32_t)(ms / 0.05 + 0.5); }
double bsusbcaptureGain2DB(void *context, int32_t gain) { return gain * 0.1; }
int32_t bsusbcaptureDB2Gain(void *context, double db) { return (int32_t)(db / 0.1 + 0.5); }

int32_t bsusbcaptureGetCameraTrigger(void *context, uint32_t *presence, uint32_t *onOff, uint32_t *strobe, uint32_t *edge,
                                     uint32_t *delay, int32_t *triggerDelay, int32_t *strobeDelay, uint32_t *mode)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    *presence = 1;
    *onOff = camera.trigger[0];
    *strobe = camera.trigger[1];
    *edge = camera.trigger[2];
    *delay = camera.trigger[3];
    *mode = camera.trigger[4];
    *triggerDelay = camera.triggerDelay;
    *strobeDelay = camera.strobeDelay;
    return SP_OK;
}

int32_t bsusbcaptureSetCameraTrigger(void *context, uint32_t onOff, uint32_t strobe, uint32_t edge, uint32_t delay,
                                     int32_t triggerDelay, int32_t strobeDelay, uint32_t mode)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    camera.trigger[0] = onOff;
    camera.trigger[1] = strobe;
    camera.trigger[2] = edge;
    camera.trigger[3] = delay;
    camera.trigger[4] = mode;
    camera.triggerDelay = triggerDelay;
    camera.strobeDelay = strobeDelay;
    return SP_OK;
}

/* In millimetres. */
int32_t bsusbcaptureGetCameraPixelSize(void *context, double *width, double *height)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    *width = *height = 0.0044;
    return SP_OK;
}

int32_t bsusbcaptureReadUserArea(void *context, int32_t address, uint8_t *data, int32_t size)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    if (address < 0 || size < 0 || address + size > (int32_t)sizeof camera.user_area) return SP_INVALID_ARGUMENT;
    memcpy(data, camera.user_area + address, size);
    return SP_OK;
}

int32_t bsusbcaptureWriteUserArea(void *context, int32_t address, const uint8_t *data, int32_t size)
{
    int32_t result = check(context);
    if (result != SP_OK) return result;
    if (address < 0 || size < 0 || address + size > (int32_t)sizeof camera.user_area) return SP_INVALID_ARGUMENT;
    memcpy(camera.user_area + address, data, size);
    return SP_OK;
}
