/* Stand-in for Xeneth.dll and Xeneth64.dll, the Talnezo cameras' SDK, which this machine lacks: the
 * entry points that 122's XCamera calls for the Talnezo plug-in (119), over one camera, cam://0. The
 * camera is there while XENETH_SERIAL names its serial number; XENETH_MODEL names the model that the
 * device list shows (XEVA-USB when unset) and XENETH_PRODUCT_ID its product id (33040 when unset). Its
 * sensor is 320 x 256 with 12 bits in 16 bit pixels; its properties hold what was set (reading one it
 * lacks gives NotFound); while capturing, a frame is the sensor's ramp, moving on with each frame. A
 * calibration loads from a file that exists, which the software correction filter then applies. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The wrapper's XErrorCodes that this camera returns. */
enum { X_OK = 0, X_NOT_FOUND = 10006, X_NO_FRAME = 10008, X_MISMATCHED = 10010, X_INVALID_HANDLE = 10012 };

#define WIDTH 320
#define HEIGHT 256
#define HANDLE 1u
#define PROPERTY_COUNT 64

typedef struct { char name[32]; int64_t value; } PROPERTY;

static struct
{
    int open, capturing, calibrated, filter;
    uint32_t frame_count;
    int property_count;
    PROPERTY properties[PROPERTY_COUNT];
} camera;

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value != NULL && *value != '\0' ? value : fallback;
}

static PROPERTY *find(const char *name)
{
    int i;
    for (i = 0; i < camera.property_count; i++)
        if (strcmp(camera.properties[i].name, name) == 0) return &camera.properties[i];
    return NULL;
}

static void set(const char *name, int64_t value)
{
    PROPERTY *property = find(name);
    if (property == NULL && camera.property_count < PROPERTY_COUNT)
    {
        property = &camera.properties[camera.property_count++];
        strncpy(property->name, name, sizeof property->name - 1);
    }
    if (property != NULL) property->value = value;
}

/* The properties that the camera has when it is opened. */
static void initialize(void)
{
    static const char *zero[] = { "TriggerDelay", "Fan", "CaptureMode", "ADCVIN", "ADCVREF", "VDETCOM",
                                  "TriggerActivate", "CMDMULRD", "LowGain" };
    size_t i;
    camera.property_count = 0;
    for (i = 0; i < sizeof zero / sizeof zero[0]; i++) set(zero[i], 0);
    set("IntegrationTime", 1000);
    set("Temperature", 300);
    set("SETTLE", 300);
    set("Framerate", 100);
    set("_CAM_PID", strtol(setting("XENETH_PRODUCT_ID", "33040"), NULL, 10));
    set("_CAM_SER", strtol(setting("XENETH_SERIAL", "0"), NULL, 10));
}

static int valid(uint32_t handle) { return handle == HANDLE && camera.open; }

void XC_GetDeviceList(char *list, int32_t length)
{
    const char *serial = setting("XENETH_SERIAL", NULL);
    if (length < 1) return;
    list[0] = '\0';
    if (serial != NULL)
        snprintf(list, (size_t)length, "cam://0|%s (SER %lX)", setting("XENETH_MODEL", "XEVA-USB"), strtoul(serial, NULL, 10));
}

uint32_t XC_OpenCamera(const char *name, void *callback, void *user)
{
    if (setting("XENETH_SERIAL", NULL) == NULL || strcmp(name, "cam://0") != 0) return 0;
    if (!camera.open) initialize();
    camera.open = 1;
    return HANDLE;
}

uint32_t XC_CloseCamera(uint32_t handle)
{
    if (!valid(handle)) return X_INVALID_HANDLE;
    camera.open = camera.capturing = camera.calibrated = camera.filter = 0;
    return X_OK;
}

char XC_IsInitialised(uint32_t handle) { return (char)valid(handle); }
uint32_t XC_GetWidth(uint32_t handle) { return valid(handle) ? WIDTH : 0; }
uint32_t XC_GetHeight(uint32_t handle) { return valid(handle) ? HEIGHT : 0; }
uint32_t XC_GetMaxWidth(uint32_t handle) { return valid(handle) ? WIDTH : 0; }
uint32_t XC_GetMaxHeight(uint32_t handle) { return valid(handle) ? HEIGHT : 0; }
uint8_t XC_GetBitSize(uint32_t handle) { return valid(handle) ? 12 : 0; }
uint32_t XC_GetFrameSize(uint32_t handle) { return valid(handle) ? WIDTH * HEIGHT * 2 : 0; }
uint32_t XC_GetFrameCount(uint32_t handle) { return valid(handle) ? camera.frame_count : 0; }
char XC_IsCapturing(uint32_t handle) { return (char)(valid(handle) && camera.capturing); }

double XC_GetFrameRate(uint32_t handle)
{
    PROPERTY *rate = valid(handle) ? find("Framerate") : NULL;
    return rate != NULL ? (double)rate->value : 0.0;
}

int32_t XC_StartCapture(uint32_t handle)
{
    if (!valid(handle)) return X_INVALID_HANDLE;
    camera.capturing = 1;
    return X_OK;
}

int32_t XC_StopCapture(uint32_t handle)
{
    if (!valid(handle)) return X_INVALID_HANDLE;
    camera.capturing = 0;
    return X_OK;
}

/* The camera's own 16 bit pixels, whatever the type asked for. */
int32_t XC_GetFrame(uint32_t handle, uint32_t type, uint32_t flags, uint16_t *buffer, uint32_t size)
{
    uint32_t x, y;
    if (!valid(handle)) return X_INVALID_HANDLE;
    if (!camera.capturing) return X_NO_FRAME;
    if (size < WIDTH * HEIGHT * 2) return X_MISMATCHED;
    for (y = 0; y < HEIGHT; y++)
        for (x = 0; x < WIDTH; x++) buffer[y * WIDTH + x] = (uint16_t)((x + y + camera.frame_count) & 0xFFF);
    camera.frame_count++;
    return X_OK;
}

int32_t XC_GetPropertyValueL(uint32_t handle, const char *name, int64_t *value)
{
    PROPERTY *property;
    if (!valid(handle)) return X_INVALID_HANDLE;
    property = find(name);
    if (property == NULL) return X_NOT_FOUND;
    *value = property->value;
    return X_OK;
}

int32_t XC_SetPropertyValueL(uint32_t handle, const char *name, int64_t value, const char *unit)
{
    if (!valid(handle)) return X_INVALID_HANDLE;
    set(name, value);
    return X_OK;
}

int32_t XC_LoadCalibration(uint32_t handle, const char *filename, int32_t flags)
{
    FILE *file;
    if (!valid(handle)) return X_INVALID_HANDLE;
    file = fopen(filename, "rb");
    if (file == NULL) return X_NOT_FOUND;
    fclose(file);
    camera.calibrated = 1;
    return X_OK;
}

int32_t XC_FLT_GetFilterList(uint32_t handle, char *list, uint32_t length)
{
    if (!valid(handle)) return X_INVALID_HANDLE;
    if (length > 0) snprintf(list, length, "%s", camera.calibrated ? "SoftwareCorrection" : "");
    return X_OK;
}

/* The software correction filter runs on a loaded calibration; its id is 1. */
uint32_t XC_FLT_Queue(uint32_t handle, const char *name, const char *parameters)
{
    if (!valid(handle) || !camera.calibrated || strcmp(name, "SoftwareCorrection") != 0) return 0;
    camera.filter = 1;
    return 1;
}

char XC_IsFilterRunning(uint32_t handle, uint32_t filter) { return (char)(valid(handle) && filter == 1 && camera.filter); }

void XC_RemImageFilter(uint32_t handle, uint32_t filter)
{
    if (valid(handle) && filter == 1) camera.filter = 0;
}
