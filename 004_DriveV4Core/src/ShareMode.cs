/*
 * Defines ShareMode as bit flags, so Read | Write combines to 3.
 */
using System;

namespace DriveV4.Core
{
    [Flags]
    public enum ShareMode
    {
        Read = 1,
        Write = 2,
        Delete = 4
    }
}
