/* Stand-in for ObsalinMtApi.dll, the touch controller's library: a simulated touch device,
   not the real one. Only the functions that TelveTia's ObsalinApi calls.
   OBSALIN_SCREEN_COUNT: touch screens (1). OBSALIN_TOUCH_COUNT_<n>: screen n's physical touch
   count (15000), which ObsalinSetPhysicalTouchCount sets. OBSALIN_EMULATION_MODE: 1 when the
   controller runs in emulation mode (0). */
#include <stdio.h>
#include "env.h"

int32_t ObsalinGetScreenCount(void)
{
    return (int32_t)env_ulong("OBSALIN_SCREEN_COUNT", 1);
}

static int valid_screen(int32_t screen)
{
    return screen >= 0 && screen < ObsalinGetScreenCount();
}

uint64_t ObsalinGetPhysicalTouchCount(int32_t screen)
{
    char name[40];
    const char *s;
    if (!valid_screen(screen)) return 0;
    snprintf(name, sizeof name, "OBSALIN_TOUCH_COUNT_%d", screen);
    s = env_str(name, "15000");
    return strtoull(s, NULL, 0);
}

int32_t ObsalinSetPhysicalTouchCount(int32_t screen, uint64_t count)
{
    char name[40], value[24];
    if (!valid_screen(screen)) return 0;
    snprintf(name, sizeof name, "OBSALIN_TOUCH_COUNT_%d", screen);
    snprintf(value, sizeof value, "%llu", (unsigned long long)count);
    return setenv(name, value, 1) == 0;
}

int32_t ObsalinIsEmulationMode(int32_t screen)
{
    return valid_screen(screen) && env_ulong("OBSALIN_EMULATION_MODE", 0) != 0;
}
