/* Stand-in for ECIOCtrl_Library.DLL, the embedded board's EC I/O library: a simulated EC, not the
   real one. Only the functions that TelveTia's ObsalinApi calls.
   ECIO_PANEL_ON_TIME: the panel on-time string, "hour:minute" ("4870:25"). */
#include "env.h"

#define EAPI_STATUS_SUCCESS 0x00000000u
#define EAPI_STATUS_UNSUPPORTED 0xFFFFFCFFu
#define EAPI_STATUS_MORE_DATA 0xFFFFF9FFu
#define ECIO_ID_PANEL_ON_TIME 0x90001u

uint32_t EcIoInitialize(void)
{
    return EAPI_STATUS_SUCCESS;
}

uint32_t EcIoUnInitialize(void)
{
    return EAPI_STATUS_SUCCESS;
}

/* length: the buffer's size in, the string's length with its terminator out. */
uint32_t EcIoGetString(uint32_t id, char *buffer, uint32_t *length)
{
    const char *s;
    uint32_t needed;
    if (id != ECIO_ID_PANEL_ON_TIME) return EAPI_STATUS_UNSUPPORTED;
    s = env_str("ECIO_PANEL_ON_TIME", "4870:25");
    needed = (uint32_t)strlen(s) + 1;
    if (needed > *length)
    {
        *length = needed;
        return EAPI_STATUS_MORE_DATA;
    }
    copy_str(buffer, (int)*length, s);
    *length = needed;
    return EAPI_STATUS_SUCCESS;
}
