/*
 * Declares opaque native layouts for a displayed-area object (784 bytes) and its list (32 bytes);
 * the StructLayout Size, not the single long field, sets each size.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 784), NativeCppClass]
internal struct DVPSDisplayedArea
{
    private long _storage;
}

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
internal struct DVPSDisplayedArea_PList
{
    private long _storage;
}
