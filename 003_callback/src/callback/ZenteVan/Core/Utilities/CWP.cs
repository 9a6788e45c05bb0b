/*
 * Window skip bits; CWP_ALL is 0, so it is simply the absence of the other three.
 */
using System;

namespace callback.ZenteVan.Core.Utilities
{
    [Flags()]
    public enum CWP
    {
        CWP_ALL = 0x0,
        CWP_SKIPINVISIBLE = 0x1,
        CWP_SKIPDISABLED = 0x2,
        CWP_SKIPTRANSPARENT = 0x4
    }
}
