/* Stand-in for EAPI_Library.dll, the embedded board's EAPI library: a simulated board, not the
   real one. Only the functions that TelveTia's ObsalinApi calls.
   EAPI_INIT_STATUS: what EApiLibInitialize returns (0, success; 0xFFFFF0FF is EAPI's error).
   EAPI_BACKLIGHT: backlight brightness 0..255 (204). EAPI_CPU_TEMP: CPU temperature in tenths of
   a kelvin (3232, 50 C). EAPI_FAN_CPU, EAPI_FAN_CPU2: fans in RPM (2400, 1900).
   EAPI_VOLTAGE_12V, EAPI_VOLTAGE_VBAT: DC input and CMOS battery in mV (12150, 3050). */
#include "env.h"

#define EAPI_STATUS_SUCCESS 0x00000000u
#define EAPI_STATUS_UNSUPPORTED 0xFFFFFCFFu

uint32_t EApiLibInitialize(void)
{
    return (uint32_t)env_ulong("EAPI_INIT_STATUS", EAPI_STATUS_SUCCESS);
}

uint32_t EApiLibUnInitialize(void)
{
    return EAPI_STATUS_SUCCESS;
}

uint32_t EApiVgaGetBacklightBrightness(uint32_t id, uint32_t *value)
{
    if (id > 2) return EAPI_STATUS_UNSUPPORTED;
    *value = (uint32_t)env_ulong("EAPI_BACKLIGHT", 204);
    return EAPI_STATUS_SUCCESS;
}

uint32_t EApiBoardGetValue(uint32_t id, uint32_t *value)
{
    switch (id)
    {
    case 0x20000: *value = (uint32_t)env_ulong("EAPI_CPU_TEMP", 3232); break;
    case 0x22000: *value = (uint32_t)env_ulong("EAPI_FAN_CPU", 2400); break;
    case 0x22008: *value = (uint32_t)env_ulong("EAPI_FAN_CPU2", 1900); break;
    case 0x2101C: *value = (uint32_t)env_ulong("EAPI_VOLTAGE_12V", 12150); break;
    case 0x21010: *value = (uint32_t)env_ulong("EAPI_VOLTAGE_VBAT", 3050); break;
    default: return EAPI_STATUS_UNSUPPORTED;
    }
    return EAPI_STATUS_SUCCESS;
}
