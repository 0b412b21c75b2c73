/*
 * Wraps a native input file stream: the constructor builds the native object in unmanaged memory,
 * stores its pointer in the inherited _obj container and registers that container with _dcmtk.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using vc.cppcli.attributes.c;
using vc.cppcli.attributes.ap;
using std;
using DCMTK.NET._internal;

namespace DCMTK.NET {
  public class DcmInputFileStream : DcmInputStream {
    internal readonly DCMTK.NET._internal.ObjectContainerHolder _dcmtk;
    public DcmInputFileStream(string fileName, long offset = 0) : base() {
      _dcmtk = new ObjectContainerHolder();
      InitObj(fileName, offset);
    }
    /// <summary>
    /// Constructs into a 40-byte block. The finally always frees the ANSI copy of fileName, and
    /// frees the block only if construction threw. A null allocation leaves pObj null.
    /// </summary>
    private unsafe void InitObj(string fileName, long offset) {
      global::DcmInputFileStream* allocated = (global::DcmInputFileStream*) Module1.@new(40u);
      bool constructed = false;
      global::DcmInputFileStream* result = null;
      IntPtr name = Marshal.StringToHGlobalAnsi(fileName);
      try {
        if (allocated != null) {
          result = Module1.ConstructInputFileStream(allocated, (sbyte*) name, offset);
        }
        constructed = true;
      } finally {
        Marshal.FreeHGlobal(name);
        if (!constructed) {
          Module1.delete(allocated, 40u);
        }
      }
      _obj.pObj = (global::DcmInputStream*) result;
      _dcmtk.set_obj(_obj);
      GC.KeepAlive(this);
    }
    public void ReserveFileStream() {
    }
    /// <summary>
    /// _dcmtk is released in an inner finally, so it is released even if base.Dispose(true) throws.
    /// </summary>
    [HandleProcessCorruptedStateExceptions()]protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      if (disposing) {
        try {
        } finally {
          try {
            base.Dispose(true);
          } finally {
            ((IDisposable)_dcmtk).Dispose();
          }
        }
      } else {
        base.Dispose(false);
      }
    }
  }
}
