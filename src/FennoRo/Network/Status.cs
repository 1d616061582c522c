/*
 * Bit flags for service state; values can be combined, None is zero, and each flag is one bit.
 */
using System;

namespace FennoRo.Network
{
    [Flags]
    public enum Status
    {
        None           = 0,
        Ready          = 1 << 0,
        Busy           = 1 << 1,
        OutOfSync      = 1 << 2,
        LoadFailed     = 1 << 3,
        NoInternet     = 1 << 4,
        UnknownError   = 1 << 5
    }
}
