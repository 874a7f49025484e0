/* Stand-in for the Pyrocam III camera (no camera is attached here), as the Pyrocam III API (058) reaches it:
 * its USB device opened by path with kernel32's CreateFileW ("\\.\PyrocamIII-<index>") and driven with
 * DeviceIoControl, which Fenreria.Source.Pyrocam.III.API.dll.config maps to this library under Mono.
 * One camera, at index 0, whose serial number PYROCAM3_SERIAL names (README); naming another powers up
 * another camera, so a test can present a new one. Its console and factory
 * records are held as written, in the camera's (big-endian) byte order; writing Calibrate runs a
 * calibration that takes CALIBRATION_MS and leaves valid bad pixel and gain frames for the trigger
 * method; while acquiring, each frame is a ramp of 124 x 124 14 bit pixels followed by the console record. */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_READY 21
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122

#define IOCTL(function) ((0x22u << 16) | ((0x800u + (function)) << 2))
#define IOCTL_GET_CONSOLE IOCTL(0)
#define IOCTL_SET_CONSOLE IOCTL(1)
#define IOCTL_GET_FACTORY IOCTL(2)
#define IOCTL_SET_FACTORY IOCTL(3)
#define IOCTL_READ_FRAME IOCTL(4)

#define STATUS_BUSY 0x0001u
#define STATUS_CALIBRATE_VALID 0x0002u
#define STATUS_VALID_FLASH_PULSE_BADPIX 0x1000u
#define STATUS_VALID_FLASH_CHOP_BADPIX 0x2000u
#define STATUS_VALID_FLASH_PULSE_GAINFRAME 0x4000u
#define STATUS_VALID_FLASH_CHOP_GAINFRAME 0x8000u
#define STATUS_BAD_PIX_CORRECT 0x40000u
#define STATUS_GAIN_CORRECT 0x80000u

#define SIDE 124
#define CALIBRATION_MS 300
#define CALIBRATION_FRAMES 16

#pragma pack(push, 1)
typedef struct {
    uint32_t Acquire, Calibrate, Debug, Status, Mode, TriggerMethod, ChopRate, PulsePeriod, SkippedTriggers,
        ExposureTime, PulseLockin, PulseLockinPeriod, VideoTrigger, VideoTriggerThreshold, DAC_A, DAC_B, Gain,
        OffsetBias, BadPixCorrection, GainCorrection, SkippedFrames, CalibrateAverage;
    char FirmwareRevision[8];
    uint32_t VisibleWavelength;
    uint32_t Reserved[39];
} Console;

typedef struct {
    uint16_t SerialNumber, Demo;
    char HardwareRevision, DetectorType;
    uint16_t DetectorWidth, DetectorHeight;
    char Rest[246];
} Factory;
#pragma pack(pop)

static Console console;
static Factory factory;
static int opened;
static uint32_t frames;
static double calibration_end, next_frame;

static uint32_t be32(uint32_t v) { return __builtin_bswap32(v); }
static uint16_t be16(uint16_t v) { return __builtin_bswap16(v); }

static double now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1e3 + t.tv_nsec / 1e6;
}

static void sleep_ms(double ms)
{
    struct timespec t = { (time_t)(ms / 1e3), (long)((ms - (time_t)(ms / 1e3) * 1e3) * 1e6) };
    nanosleep(&t, NULL);
}

static void power_on(uint16_t serial)
{
    memset(&console, 0, sizeof console);
    memset(&factory, 0, sizeof factory);
    frames = 0;
    factory.SerialNumber = be16(serial);
    factory.HardwareRevision = 3;
    factory.DetectorWidth = be16(SIDE);
    factory.DetectorHeight = be16(SIDE);
    console.Mode = be32(1);
    console.PulsePeriod = be32(20000);
    console.ExposureTime = be32(1000);
    console.Gain = be32(100);
    memcpy(console.FirmwareRevision, "3.1.0", 5);
}

/* Ends a calibration whose time is up: the frames of the trigger method's kind become valid. */
static void update(void)
{
    uint32_t status = be32(console.Status);
    if ((status & STATUS_BUSY) && now_ms() >= calibration_end) {
        int chop = be32(console.TriggerMethod) == 1;
        status &= ~STATUS_BUSY;
        status |= STATUS_CALIBRATE_VALID | (chop ? STATUS_VALID_FLASH_CHOP_BADPIX | STATUS_VALID_FLASH_CHOP_GAINFRAME
                                                 : STATUS_VALID_FLASH_PULSE_BADPIX | STATUS_VALID_FLASH_PULSE_GAINFRAME);
        console.Calibrate = 0;
        console.CalibrateAverage = be32(CALIBRATION_FRAMES);
    }
    int chop = be32(console.TriggerMethod) == 1;
    status &= ~(STATUS_BAD_PIX_CORRECT | STATUS_GAIN_CORRECT);
    if (console.BadPixCorrection && (status & (chop ? STATUS_VALID_FLASH_CHOP_BADPIX : STATUS_VALID_FLASH_PULSE_BADPIX)))
        status |= STATUS_BAD_PIX_CORRECT;
    if (console.GainCorrection && (status & (chop ? STATUS_VALID_FLASH_CHOP_GAINFRAME : STATUS_VALID_FLASH_PULSE_GAINFRAME)))
        status |= STATUS_GAIN_CORRECT;
    console.Status = be32(status);
}

static int fail(int error)
{
    errno = error;
    return 0;
}

void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                  uint32_t flags, void *template_file)
{
    static const char path[] = "\\\\.\\PyrocamIII-0";
    size_t i;
    for (i = 0; path[i]; i++)
        if (name[i] != (uint16_t)path[i])
            break;
    if (path[i] || name[i]) {
        errno = ERROR_FILE_NOT_FOUND;
        return (void *)(intptr_t)-1;
    }
    const char *setting = getenv("PYROCAM3_SERIAL");
    uint16_t serial = (uint16_t)(setting && *setting ? atoi(setting) : 3001);
    if (be16(factory.SerialNumber) != serial)
        power_on(serial);
    opened++;
    return (void *)(intptr_t)0x3001;
}

int CloseHandle(void *handle)
{
    if ((intptr_t)handle != 0x3001 || opened == 0)
        return fail(ERROR_INVALID_HANDLE);
    opened--;
    return 1;
}

int DeviceIoControl(void *handle, uint32_t code, void *in, uint32_t in_size, void *out, uint32_t out_size,
                    uint32_t *returned, void *overlapped)
{
    if ((intptr_t)handle != 0x3001 || opened == 0)
        return fail(ERROR_INVALID_HANDLE);
    update();
    *returned = 0;
    switch (code) {
    case IOCTL_GET_CONSOLE:
    case IOCTL_GET_FACTORY: {
        const void *record = code == IOCTL_GET_CONSOLE ? (const void *)&console : (const void *)&factory;
        if (out_size < 256)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        memcpy(out, record, 256);
        *returned = 256;
        return 1;
    }
    case IOCTL_SET_CONSOLE: {
        Console next;
        if (in_size < sizeof next)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        memcpy(&next, in, sizeof next);
        uint32_t exposure = be32(next.ExposureTime), threshold = be32(next.VideoTriggerThreshold);
        if (exposure < 50 || exposure > 12800 || be32(next.TriggerMethod) > 1 || be32(next.ChopRate) > 1 || threshold > 4)
            return fail(ERROR_INVALID_PARAMETER);
        /* The camera keeps its own status and counters; writing Calibrate starts a calibration. */
        next.Status = console.Status;
        next.Mode = console.Mode;
        next.PulsePeriod = console.PulsePeriod;
        next.CalibrateAverage = console.CalibrateAverage;
        memcpy(next.FirmwareRevision, console.FirmwareRevision, sizeof next.FirmwareRevision);
        if (next.Calibrate && !(be32(console.Status) & STATUS_BUSY)) {
            next.Status = be32(be32(console.Status) | STATUS_BUSY);
            calibration_end = now_ms() + CALIBRATION_MS;
        }
        if (!next.Acquire || !console.Acquire)
            next_frame = now_ms();
        console = next;
        update();
        return 1;
    }
    case IOCTL_SET_FACTORY:
        if (in_size < sizeof factory)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        memcpy(&factory, in, sizeof factory);
        return 1;
    case IOCTL_READ_FRAME: {
        uint32_t pixels = SIDE * SIDE * 2;
        if (!console.Acquire || (be32(console.Status) & STATUS_BUSY))
            return fail(ERROR_NOT_READY);
        if (out_size < pixels + sizeof console)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        double wait = next_frame - now_ms();
        if (wait > 0)
            sleep_ms(wait);
        next_frame = (wait > 0 ? next_frame : now_ms()) + be32(console.PulsePeriod) / 1e3;
        uint16_t *frame = out;
        for (uint32_t i = 0; i < SIDE * SIDE; i++)
            frame[i] = (uint16_t)((i % SIDE + frames) & 0x3FFF);
        frames++;
        memcpy((char *)out + pixels, &console, sizeof console);
        *returned = pixels + sizeof console;
        return 1;
    }
    default:
        return fail(ERROR_INVALID_PARAMETER);
    }
}
