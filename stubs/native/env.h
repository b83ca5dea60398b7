/* Shared by the native stand-ins in this folder: every reading comes from an environment
   variable, read at each call, with a plausible default when the variable is unset or empty.
   Numbers are decimal, or hexadecimal with 0x. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static inline unsigned long env_ulong(const char *name, unsigned long def)
{
    const char *s = getenv(name);
    return (s && *s) ? strtoul(s, NULL, 0) : def;
}

static inline const char *env_str(const char *name, const char *def)
{
    const char *s = getenv(name);
    return (s && *s) ? s : def;
}

/* Copies s into buf of size bytes, cut to fit, always terminated. */
static inline void copy_str(char *buf, int size, const char *s)
{
    if (size <= 0) return;
    strncpy(buf, s, size - 1);
    buf[size - 1] = '\0';
}
