/*
 * Owns a native hash dictionary iterator pointer, either adopted through the pointer constructor
 * or null from the default one, and frees it once via _cleanup.
 */
using DCMTK.NET;
using std;
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using vc.cppcli.attributes.c;
using vc.cppcli.attributes.ap;

namespace DCMTK.NET._internal {
  internal class HashDictIteratorHandle : _i_dcmtk_object_container, IDisposable {
    internal unsafe global::DcmHashDictIterator* pObj;
    internal bool bFree;
    /// <summary>
    /// No native teardown call precedes the free here: the 16-byte block is released directly and
    /// pObj is cleared, so repeated disposal does nothing.
    /// </summary>
    private unsafe void _cleanup() {
      if (bFree) {
        global::DcmHashDictIterator* d = pObj;
        if (0 != (long) d) {
          Module1.delete(d, 16u);
          pObj = null;
        }
      }
    }
    /// <summary>
    /// Takes ownership of P.
    /// </summary>
    internal unsafe HashDictIteratorHandle(void* P) {
      pObj = (global::DcmHashDictIterator*) P;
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
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
    internal unsafe HashDictIteratorHandle() {
      pObj = null;
      bFree = true;
    }
  }
}
