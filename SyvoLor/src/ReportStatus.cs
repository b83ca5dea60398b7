/*
 * Flag bits for report status that combine with bitwise OR; only bit 0 is named for a specific
 * meaning.
 */
using System;

namespace SyvoLor
{
    [Flags]
    public enum ReportStatus
    {
        None = 0,
        IgnoreComputerAlerts = 1 << 0,
        bit2 = 1 << 1,
        bit3 = 1 << 2,
        bit4 = 1 << 3,
        bit5 = 1 << 4,
        bit6 = 1 << 5,
        bit7 = 1 << 6,
        bit8 = 1 << 7
    }
}
