/*
 * Mirrors an 8-byte native exception pointer, with static copy and destroy helpers that forward to
 * native routines.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using vc.cppcli.attributes.c;
using vc.cppcli.attributes.ap;
using DCMTK.NET;

namespace std {
  [NativeCppClass(), StructLayout(LayoutKind.Sequential, Size = 8)]
  internal struct exception_ptr {
    /// <summary>
    /// A null target makes the copy a no-op; source is passed on as given.
    /// </summary>
    [SpecialName]public static unsafe void CopyFrom(exception_ptr* target, exception_ptr* source) {
      if (target != null) {
        Module1.__ExceptionPtrCopy(target, source);
      }
    }
    [SpecialName]public static unsafe void Destroy(exception_ptr* target) {
      Module1.__ExceptionPtrDestroy(target);
    }
  }
}
