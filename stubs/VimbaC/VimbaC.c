/* Stand-in for the Vimba SDK's C library (VimbaC.dll; no camera is attached here), as the Vimba plug-in's
 * wrapper (038, VimbaAPI and VimbaFrameAcquisiton) calls it, which Fenreria.Source.Vimba.dll.config maps to this
 * library under Mono. One GigE camera on one Ethernet interface, named by VIMBA_MODEL, VIMBA_SERIAL and
 * VIMBA_CAMERA_ID (README): a 5120 x 5120 sensor with 1 to 4 fold binning and Mono8, Mono10 and Mono12 pixels.
 * Its features are held as set within their ranges (the region's within the binned sensor, in steps of 8
 * columns and 4 rows); a value out of range, of another type or for a feature it lacks is refused with the
 * SDK's error. While acquiring, each frame waited for is a ramp of the region and pixel format set (each
 * pixel its column plus the frame's number, 16 bit words little-endian for Mono10 and Mono12), at the frame
 * rate set, at most what 115 MB/s carries. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { OK = 0, NOT_FOUND = -3, BAD_HANDLE = -4, INVALID_ACCESS = -7, BAD_PARAMETER = -8, WRONG_TYPE = -10,
       INVALID_VALUE = -11, TIMEOUT = -12, MORE_DATA = -17, NOT_AVAILABLE = -19 };
enum { INT, FLOAT, ENUM, STRING, COMMAND };
enum { INTERFACE_ETHERNET = 2 };
#define SENSOR 5120
#define BANDWIDTH 115e6
#define HANDLE ((void *)0x5120)
#define MAX_FRAMES 16

typedef struct {
    const char *cameraIdString, *cameraName, *modelName, *serialString;
    uint32_t permittedAccess;
    const char *interfaceIdString;
} CameraInfo;
typedef struct {
    const char *interfaceIdString;
    int32_t interfaceType;
    const char *interfaceName, *serialString;
    uint32_t permittedAccess;
} InterfaceInfo;
typedef struct {
    void *buffer;
    uint32_t bufferSize;
    void *context[4];
    int32_t receiveStatus;
    uint32_t receiveFlags, imageSize, ancillarySize, pixelFormat, width, height, offsetX, offsetY;
    uint64_t frameID, timestamp;
} Frame;

typedef struct {
    const char *name;
    int type, writable;
    int64_t value, min, max, increment;
    double real, realMin, realMax;
    const char *values[6];
    char text[64];
} Feature;

static Feature features[] = {
    { "SensorWidth", INT, 0, SENSOR, SENSOR, SENSOR, 1 },
    { "SensorHeight", INT, 0, SENSOR, SENSOR, SENSOR, 1 },
    { "BinningHorizontal", INT, 1, 1, 1, 4, 1 },
    { "BinningVertical", INT, 1, 1, 1, 4, 1 },
    { "Width", INT, 1, SENSOR, 8, SENSOR, 8 },
    { "Height", INT, 1, SENSOR, 8, SENSOR, 4 },
    { "OffsetX", INT, 1, 0, 0, 0, 8 },
    { "OffsetY", INT, 1, 0, 0, 0, 4 },
    { "PayloadSize", INT, 0, 0, 0, 0, 1 },
    { "ExposureTimeAbs", FLOAT, 1, 0, 0, 0, 0, 10000, 10, 60000000 },
    { "Gain", FLOAT, 1, 0, 0, 0, 0, 0, 0, 32 },
    { "BlackLevel", FLOAT, 1, 0, 0, 0, 0, 0, 0, 127 },
    { "AcquisitionFrameRateAbs", FLOAT, 1, 0, 0, 0, 0, 1, 0.01, 1 },
    { "AcquisitionFrameRateLimit", FLOAT, 0, 0, 0, 0, 0, 1, 0.01, 1000 },
    { "PixelFormat", ENUM, 1, 0, 0, 0, 0, 0, 0, 0, { "Mono8", "Mono10", "Mono12" } },
    { "ExposureAuto", ENUM, 1, 0, 0, 0, 0, 0, 0, 0, { "Off", "Continuous" } },
    { "BalanceWhiteAuto", ENUM, 1, 0, 0, 0, 0, 0, 0, 0, { "Off", "Continuous" } },
    { "TriggerMode", ENUM, 1, 0, 0, 0, 0, 0, 0, 0, { "Off", "On" } },
    { "TriggerSource", ENUM, 1, 0, 0, 0, 0, 0, 0, 0, { "Freerun", "Line1", "Line2", "Software" } },
    { "TriggerActivation", ENUM, 1, 0, 0, 0, 0, 0, 0, 0, { "RisingEdge", "FallingEdge" } },
    { "TriggerSelector", ENUM, 1, 0, 0, 0, 0, 0, 0, 0, { "FrameStart", "AcquisitionStart" } },
    { "CorrectionMode", ENUM, 1, 0, 0, 0, 0, 0, 0, 0, { "Off", "On" } },
    { "DeviceFirmwareVersion", STRING, 0, 0, 0, 0, 0, 0, 0, 0, { 0 }, "01.54.18290" },
    { "DeviceUserID", STRING, 1 },
    { "AcquisitionStart", COMMAND, 1 },
    { "AcquisitionStop", COMMAND, 1 },
};
#define FEATURES (int)(sizeof features / sizeof features[0])

static int started, opened, capturing, acquiring;
static Frame *announced[MAX_FRAMES];
static int queued[MAX_FRAMES], announced_count;
static uint64_t frames;
static double next_frame;

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value && *value ? value : fallback;
}

static Feature *find(const char *name)
{
    for (int i = 0; i < FEATURES; i++)
        if (!strcmp(features[i].name, name))
            return &features[i];
    return NULL;
}

static int64_t get(const char *name) { return find(name)->value; }

static int bytes_per_pixel(void) { return get("PixelFormat") == 0 ? 1 : 2; }

/* The ranges that follow from the binning and region, the payload and the frame rate that the link carries. */
static void update(void)
{
    int64_t width_max = SENSOR / get("BinningHorizontal"), height_max = SENSOR / get("BinningVertical");
    Feature *width = find("Width"), *height = find("Height"), *x = find("OffsetX"), *y = find("OffsetY");
    width->max = width_max - x->value;
    height->max = height_max - y->value;
    if (width->value > width->max)
        width->value = width->max;
    if (height->value > height->max)
        height->value = height->max;
    x->max = width_max - width->value;
    y->max = height_max - height->value;
    find("PayloadSize")->value = width->value * height->value * bytes_per_pixel();
    Feature *limit = find("AcquisitionFrameRateLimit"), *rate = find("AcquisitionFrameRateAbs");
    limit->real = BANDWIDTH / (double)find("PayloadSize")->value;
    rate->realMax = limit->real;
    if (rate->real > limit->real)
        rate->real = limit->real;
}

static double now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1e3 + t.tv_nsec / 1e6;
}

static const char *camera_id(void) { return setting("VIMBA_CAMERA_ID", "DEV_000F3102A5B2"); }

static int feature(void *handle, const char *name, int type, Feature **f)
{
    if (!started)
        return -2;
    if (handle != HANDLE || !opened)
        return BAD_HANDLE;
    if (!name || !(*f = find(name)))
        return NOT_FOUND;
    return (*f)->type == type ? OK : WRONG_TYPE;
}

int VmbStartup(void)
{
    if (!started)
        find("AcquisitionFrameRateAbs")->real = 1e9;
    started = 1;
    update();
    return OK;
}

int VmbCamerasList(CameraInfo *list, uint32_t length, uint32_t *found, uint32_t size)
{
    if (!started)
        return -2;
    *found = 1;
    if (!list)
        return OK;
    if (length < 1 || size < sizeof *list)
        return length < 1 ? MORE_DATA : BAD_PARAMETER;
    list->cameraIdString = camera_id();
    list->cameraName = list->modelName = setting("VIMBA_MODEL", "GT5120");
    list->serialString = setting("VIMBA_SERIAL", "02-2142A-06178");
    list->permittedAccess = 1;
    list->interfaceIdString = "eth0";
    return OK;
}

int VmbInterfacesList(InterfaceInfo *list, uint32_t length, uint32_t *found, uint32_t size)
{
    if (!started)
        return -2;
    *found = 1;
    if (!list)
        return OK;
    if (length < 1 || size < sizeof *list)
        return length < 1 ? MORE_DATA : BAD_PARAMETER;
    list->interfaceIdString = list->interfaceName = "eth0";
    list->interfaceType = INTERFACE_ETHERNET;
    list->serialString = "";
    list->permittedAccess = 1;
    return OK;
}

int VmbCameraOpen(const char *id, uint32_t access, void **handle)
{
    if (!started)
        return -2;
    if (!id || strcmp(id, camera_id()))
        return NOT_FOUND;
    if (access != 1)
        return INVALID_ACCESS;
    opened = 1;
    *handle = HANDLE;
    return OK;
}

int VmbCameraClose(void *handle)
{
    if (handle != HANDLE || !opened)
        return BAD_HANDLE;
    opened = capturing = acquiring = announced_count = 0;
    return OK;
}

int VmbFeatureIntGet(void *handle, const char *name, int64_t *value)
{
    Feature *f;
    int error = feature(handle, name, INT, &f);
    if (!error)
        *value = f->value;
    return error;
}

int VmbFeatureIntSet(void *handle, const char *name, int64_t value)
{
    Feature *f;
    int error = feature(handle, name, INT, &f);
    if (error)
        return error;
    if (!f->writable || (acquiring && strncmp(name, "Offset", 6)))
        return INVALID_ACCESS;
    if (value < f->min || value > f->max || (value - f->min) % f->increment)
        return INVALID_VALUE;
    f->value = value;
    update();
    return OK;
}

int VmbFeatureIntRangeQuery(void *handle, const char *name, int64_t *min, int64_t *max)
{
    Feature *f;
    int error = feature(handle, name, INT, &f);
    if (!error) {
        *min = f->min;
        *max = f->max;
    }
    return error;
}

int VmbFeatureIntIncrementQuery(void *handle, const char *name, int64_t *increment)
{
    Feature *f;
    int error = feature(handle, name, INT, &f);
    if (!error)
        *increment = f->increment;
    return error;
}

int VmbFeatureFloatGet(void *handle, const char *name, double *value)
{
    Feature *f;
    int error = feature(handle, name, FLOAT, &f);
    if (!error)
        *value = f->real;
    return error;
}

int VmbFeatureFloatSet(void *handle, const char *name, double value)
{
    Feature *f;
    int error = feature(handle, name, FLOAT, &f);
    if (error)
        return error;
    if (!f->writable)
        return INVALID_ACCESS;
    if (value < f->realMin || value > f->realMax * (1 + 1e-9))
        return INVALID_VALUE;
    f->real = value;
    return OK;
}

int VmbFeatureFloatRangeQuery(void *handle, const char *name, double *min, double *max)
{
    Feature *f;
    int error = feature(handle, name, FLOAT, &f);
    if (!error) {
        *min = f->realMin;
        *max = f->realMax;
    }
    return error;
}

int VmbFeatureFloatIncrementQuery(void *handle, const char *name, int32_t *hasIncrement, double *increment)
{
    Feature *f;
    int error = feature(handle, name, FLOAT, &f);
    if (!error) {
        *hasIncrement = 0;
        *increment = 0;
    }
    return error;
}

int VmbFeatureEnumGet(void *handle, const char *name, const char **value)
{
    Feature *f;
    int error = feature(handle, name, ENUM, &f);
    if (!error)
        *value = f->values[f->value];
    return error;
}

int VmbFeatureEnumSet(void *handle, const char *name, const char *value)
{
    Feature *f;
    int error = feature(handle, name, ENUM, &f);
    if (error)
        return error;
    if (acquiring && !strcmp(name, "PixelFormat"))
        return INVALID_ACCESS;
    for (int i = 0; i < 6 && f->values[i]; i++)
        if (value && !strcmp(f->values[i], value)) {
            f->value = i;
            update();
            return OK;
        }
    return INVALID_VALUE;
}

int VmbFeatureEnumRangeQuery(void *handle, const char *name, const char **names, uint32_t length, uint32_t *filled)
{
    Feature *f;
    int error = feature(handle, name, ENUM, &f);
    if (error)
        return error;
    uint32_t count = 0;
    while (count < 6 && f->values[count])
        count++;
    if (!names) {
        *filled = count;
        return OK;
    }
    for (*filled = 0; *filled < count && *filled < length; (*filled)++)
        names[*filled] = f->values[*filled];
    return *filled < count ? MORE_DATA : OK;
}

int VmbFeatureEnumIsAvailable(void *handle, const char *name, const char *value, int32_t *available)
{
    Feature *f;
    int error = feature(handle, name, ENUM, &f);
    if (error)
        return error;
    for (int i = 0; i < 6 && f->values[i]; i++)
        if (value && !strcmp(f->values[i], value)) {
            *available = 1;
            return OK;
        }
    return INVALID_VALUE;
}

/* Without a buffer it tells the size to give, the terminating zero included. */
int VmbFeatureStringGet(void *handle, const char *name, char *buffer, uint32_t size, uint32_t *filled)
{
    Feature *f;
    int error = feature(handle, name, STRING, &f);
    if (error)
        return error;
    *filled = (uint32_t)strlen(f->text) + 1;
    if (!buffer)
        return OK;
    if (size < *filled)
        return MORE_DATA;
    memcpy(buffer, f->text, *filled);
    return OK;
}

/* DeviceUserID holds at most 16 characters. */
int VmbFeatureStringSet(void *handle, const char *name, const char *value)
{
    Feature *f;
    int error = feature(handle, name, STRING, &f);
    if (error)
        return error;
    if (!f->writable)
        return INVALID_ACCESS;
    if (!value || strlen(value) > 16)
        return INVALID_VALUE;
    strcpy(f->text, value);
    return OK;
}

int VmbFeatureCommandRun(void *handle, const char *name)
{
    Feature *f;
    int error = feature(handle, name, COMMAND, &f);
    if (error)
        return error;
    acquiring = !strcmp(name, "AcquisitionStart");
    next_frame = now_ms();
    return OK;
}

int VmbFrameAnnounce(void *handle, Frame *frame, uint32_t size)
{
    if (handle != HANDLE || !opened)
        return BAD_HANDLE;
    if (!frame || size < sizeof *frame || announced_count == MAX_FRAMES || capturing)
        return BAD_PARAMETER;
    announced[announced_count] = frame;
    queued[announced_count++] = 0;
    return OK;
}

int VmbFrameRevokeAll(void *handle)
{
    if (handle != HANDLE || !opened)
        return BAD_HANDLE;
    announced_count = 0;
    return OK;
}

int VmbCaptureStart(void *handle)
{
    if (handle != HANDLE || !opened)
        return BAD_HANDLE;
    capturing = 1;
    return OK;
}

int VmbCaptureEnd(void *handle)
{
    if (handle != HANDLE || !opened)
        return BAD_HANDLE;
    capturing = 0;
    return OK;
}

static int index_of(const Frame *frame)
{
    for (int i = 0; i < announced_count; i++)
        if (announced[i] == frame)
            return i;
    return -1;
}

int VmbCaptureFrameQueue(void *handle, Frame *frame, void *callback)
{
    if (handle != HANDLE || !opened)
        return BAD_HANDLE;
    int i = index_of(frame);
    if (i < 0 || !capturing)
        return BAD_PARAMETER;
    queued[i] = 1;
    return OK;
}

int VmbCaptureQueueFlush(void *handle)
{
    if (handle != HANDLE || !opened)
        return BAD_HANDLE;
    memset(queued, 0, sizeof queued);
    return OK;
}

/* Fills a queued frame when the camera's next one is due; a frame too small for the payload is left. */
int VmbCaptureFrameWait(void *handle, Frame *frame, uint32_t timeout)
{
    if (handle != HANDLE || !opened)
        return BAD_HANDLE;
    int i = index_of(frame);
    if (i < 0 || !queued[i])
        return BAD_PARAMETER;
    double period = 1e3 / find("AcquisitionFrameRateAbs")->real, wait = next_frame - now_ms();
    if (!acquiring || wait > timeout) {
        struct timespec t = { timeout / 1000, (long)(timeout % 1000) * 1000000 };
        nanosleep(&t, NULL);
        return TIMEOUT;
    }
    if (wait > 0) {
        struct timespec t = { (time_t)(wait / 1e3), (long)(fmod(wait, 1e3) * 1e6) };
        nanosleep(&t, NULL);
    }
    next_frame = (wait > 0 ? next_frame : now_ms()) + period;
    uint32_t width = (uint32_t)get("Width"), height = (uint32_t)get("Height"), bytes = (uint32_t)bytes_per_pixel();
    uint32_t mask = (1u << (8 + 2 * get("PixelFormat"))) - 1;
    queued[i] = 0;
    frame->width = width;
    frame->height = height;
    frame->offsetX = (uint32_t)get("OffsetX");
    frame->offsetY = (uint32_t)get("OffsetY");
    frame->imageSize = width * height * bytes;
    frame->frameID = frames;
    if (frame->bufferSize < frame->imageSize) {
        frame->receiveStatus = -4;
        return OK;
    }
    uint8_t *data = frame->buffer;
    for (uint32_t y = 0; y < height; y++)
        for (uint32_t x = 0; x < width; x++) {
            uint32_t value = (x + (uint32_t)frames) & mask, p = y * width + x;
            if (bytes == 1)
                data[p] = (uint8_t)value;
            else {
                data[2 * p] = (uint8_t)value;
                data[2 * p + 1] = (uint8_t)(value >> 8);
            }
        }
    frame->receiveStatus = 0;
    frames++;
    return OK;
}
