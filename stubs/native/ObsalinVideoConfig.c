/* Stand-in for ObsalinVideoConfig.dll, the touch monitor's video configuration library: a
   simulated monitor, not the real one. Only the functions that TelveTia's ObsalinApi calls;
   0 is success. Monitors are numbered from 0; a number past the count is an error.
   OBSALIN_MONITOR_COUNT (1), OBSALIN_MONITOR_BRIGHTNESS (80), OBSALIN_MONITOR_ON_HOURS (5200),
   OBSALIN_BACKLIGHT_ON_HOURS (4870), OBSALIN_MONITOR_FW "version.revision" (3.12),
   OBSALIN_MONITOR_MODEL (OT-1590L), OBSALIN_MONITOR_PN (E330620), OBSALIN_MONITOR_SN
   (OTS2314A0042), OBSALIN_MONITOR_POWER (1), OBSALIN_USB_DEVICES: device IDs separated by ";"
   (the touch controller 04E7:0020 and a hub). The EDID record: OBSALIN_EDID_MAKER (OTS),
   OBSALIN_EDID_SERIAL (20230042), OBSALIN_EDID_PRODUCT (1590), OBSALIN_EDID_YEAR (2023),
   OBSALIN_EDID_WEEK (14), OBSALIN_EDID_SIZE in inches (15.6). */
#include "env.h"

#define STATUS_SUCCESS 0x00000000u
#define STATUS_ERROR 0xFFFFF0FFu

typedef struct
{
    uint8_t maker0, maker1, maker2;
    uint8_t bEdidVerMajor, bEdidVerMinor;
    uint32_t dwNumericSn;
    uint16_t wProdCode, wMakeYear, wMakeWeek;
    double dDisplaySize;
} EDID_MONITOR;

static uint32_t monitor_count(void)
{
    return (uint32_t)env_ulong("OBSALIN_MONITOR_COUNT", 1);
}

static int valid_monitor(int index)
{
    return index >= 0 && (uint32_t)index < monitor_count();
}

static uint32_t get_string(int index, const char *name, const char *def, char *buf, int size)
{
    if (!valid_monitor(index) || size <= 0) return STATUS_ERROR;
    copy_str(buf, size, env_str(name, def));
    return STATUS_SUCCESS;
}

uint32_t ObsalinVideoGetMonitorCount(void)
{
    return monitor_count();
}

uint32_t ObsalinVideoGetBrightness(int index, uint32_t *brightness)
{
    if (!valid_monitor(index)) return STATUS_ERROR;
    *brightness = (uint32_t)env_ulong("OBSALIN_MONITOR_BRIGHTNESS", 80);
    return STATUS_SUCCESS;
}

uint32_t ObsalinVideoGetMonitorOnTime(int index, uint32_t *totalOnTime, uint32_t *backLightOnTime)
{
    if (!valid_monitor(index)) return STATUS_ERROR;
    *totalOnTime = (uint32_t)env_ulong("OBSALIN_MONITOR_ON_HOURS", 5200);
    *backLightOnTime = (uint32_t)env_ulong("OBSALIN_BACKLIGHT_ON_HOURS", 4870);
    return STATUS_SUCCESS;
}

uint32_t ObsalinVideoGetEdidMonitorCount(int *count)
{
    *count = (int)monitor_count();
    return STATUS_SUCCESS;
}

uint32_t ObsalinVideoGetEdidMonitors(EDID_MONITOR *monitors, int count)
{
    const char *maker = env_str("OBSALIN_EDID_MAKER", "OTS");
    int i;
    if (count <= 0 || monitor_count() == 0) return STATUS_ERROR;
    for (i = 0; i < count && (uint32_t)i < monitor_count(); i++)
    {
        EDID_MONITOR *m = &monitors[i];
        m->maker0 = (uint8_t)maker[0];
        m->maker1 = (uint8_t)(maker[0] ? maker[1] : 0);
        m->maker2 = (uint8_t)(maker[0] && maker[1] ? maker[2] : 0);
        m->bEdidVerMajor = 1;
        m->bEdidVerMinor = 4;
        m->dwNumericSn = (uint32_t)env_ulong("OBSALIN_EDID_SERIAL", 20230042);
        m->wProdCode = (uint16_t)env_ulong("OBSALIN_EDID_PRODUCT", 1590);
        m->wMakeYear = (uint16_t)env_ulong("OBSALIN_EDID_YEAR", 2023);
        m->wMakeWeek = (uint16_t)env_ulong("OBSALIN_EDID_WEEK", 14);
        m->dDisplaySize = strtod(env_str("OBSALIN_EDID_SIZE", "15.6"), NULL);
    }
    return STATUS_SUCCESS;
}

uint32_t ObsalinVideoGetFirmwareVersion(int index, uint8_t *version, uint8_t *revision)
{
    char *end;
    if (!valid_monitor(index)) return STATUS_ERROR;
    *version = (uint8_t)strtoul(env_str("OBSALIN_MONITOR_FW", "3.12"), &end, 10);
    *revision = (uint8_t)(*end == '.' ? strtoul(end + 1, NULL, 10) : 0);
    return STATUS_SUCCESS;
}

/* The list is written as UTF-16, cut to fit sizeInBytes with its terminator. */
uint32_t ObsalinVideoGetUsbDeviceList(uint16_t *list, int sizeInBytes)
{
    const char *s = env_str("OBSALIN_USB_DEVICES",
        "USB\\VID_04E7&PID_0020&REV_0100&MI_00;USB\\VID_0424&PID_2514&REV_0B53");
    int units = sizeInBytes / 2, i;
    if (units <= 0) return STATUS_ERROR;
    for (i = 0; i < units - 1 && s[i]; i++) list[i] = (uint8_t)s[i];
    list[i] = 0;
    return STATUS_SUCCESS;
}

uint32_t ObsalinVideoGetPrimaryMonitorAsciiSN(char *buf, int size)
{
    return get_string(0, "OBSALIN_MONITOR_SN", "OTS2314A0042", buf, size);
}

uint32_t ObsalinVideoGetDisplayNamesByEdid(char *buf, int size)
{
    return get_string(0, "OBSALIN_MONITOR_MODEL", "OT-1590L", buf, size);
}

uint32_t ObsalinVideoGetMonitorPN(int index, char *buf, int size)
{
    return get_string(index, "OBSALIN_MONITOR_PN", "E330620", buf, size);
}

uint32_t ObsalinVideoGetMonitorAsciiSN(int index, char *buf, int size)
{
    return get_string(index, "OBSALIN_MONITOR_SN", "OTS2314A0042", buf, size);
}

uint32_t ObsalinVideoGetMonitorPower(int index, int *power)
{
    if (!valid_monitor(index)) return STATUS_ERROR;
    *power = (int)env_ulong("OBSALIN_MONITOR_POWER", 1);
    return STATUS_SUCCESS;
}
