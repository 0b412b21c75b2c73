/*
 * Owns a native hash dictionary pointer; both Dispose overloads funnel into _cleanup, which frees
 * it once.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using vc.cppcli.attributes.c;
using vc.cppcli.attributes.ap;
using std;
using DCMTK.NET;

namespace DCMTK.NET._internal {
  internal class HashDictHandle : _i_dcmtk_object_container, IDisposable {
    internal unsafe global::DcmHashDict* pObj;
    internal bool bFree;
    /// <summary>
    /// Tears down the native object, releases its 20-byte block and clears pObj, so later calls are
    /// no-ops. With bFree false, all of it is skipped.
    /// </summary>
    private unsafe void _cleanup() {
      if (bFree) {
        global::DcmHashDict* d;
        global::DcmHashDict* e = pObj;
        if (0 != (long) e) {
          d = e;
          Module1.DeleteHashDict(d);
          Module1.delete(d, 20u);
          pObj = null;
        }
      }
    }
    internal unsafe HashDictHandle() {
      pObj = null;
      bFree = true;
    }
    private void ReleaseOnDestroy() {
      _cleanup();
    }
    private void ReleaseOnFinalize() {
      _cleanup();
    }
    public virtual unsafe void* get_obj() {
      return pObj;
    }
    [HandleProcessCorruptedStateExceptions()]protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      if (disposing) {
        _cleanup();
      } else {
        _cleanup();
      }
    }
    /// <summary>
    /// Releases the native dictionary, then tells the GC not to finalize this handle.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }
}
