/*
 * Declares an opaque 32-byte native layout for a graphic annotation list, whose one private field
 * exposes none of its contents.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
internal struct DVPSGraphicAnnotation_PList
{
    private long _storage;
}
