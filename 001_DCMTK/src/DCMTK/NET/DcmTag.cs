/*
 * Wraps a native tag built from g and e, storing its pointer in the inherited _obj container and
 * registering that container with _dcmtk for later disposal.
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
  public class DcmTag : DcmTagKey {
    internal readonly DCMTK.NET._internal.NativeTagHandle _dcmtk;
    public DcmTag(ushort g, ushort e) : base() {
      _dcmtk = new NativeTagHandle();
      InitObj(g, e);
    }
    /// <summary>
    /// Constructs into a 40-byte block and frees that block only if construction throws; a null
    /// allocation leaves pObj null. GC.KeepAlive keeps this reachable until the pointer has been
    /// stored.
    /// </summary>
    private unsafe void InitObj(ushort g, ushort e) {
      global::DcmTag* allocated = (global::DcmTag*) Module1.@new(40u);
      bool constructed = false;
      global::DcmTag* result = null;
      try {
        if (allocated != null) {
          result = Module1.ConstructTag(allocated, g, e);
        }
        constructed = true;
      } finally {
        if (!constructed) {
          Module1.delete(allocated, 40u);
        }
      }
      _obj.pObj = (global::DcmTagKey*) result;
      _dcmtk.set_obj(_obj);
      GC.KeepAlive(this);
    }
    public void Reserve() {
    }
    /// <summary>
    /// The inner finally releases _dcmtk even if base.Dispose(true) throws.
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
