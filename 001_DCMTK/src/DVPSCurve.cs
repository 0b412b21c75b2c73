/*
 * Declares opaque, fixed-size native layouts for a curve object (136 bytes) and its list (32
 * bytes), handled on the managed side through pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 136), NativeCppClass]
internal struct DVPSCurve
{
    private long _storage;
}

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
internal struct DVPSCurve_PList
{
    private long _storage;
}
