/*
 * Holds a native input stream pointer and exposes it through get_obj; disposal in either mode goes
 * through _cleanup.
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
  internal partial class InputStreamHandle : _i_dcmtk_object_container, IDisposable {
    internal unsafe global::DcmInputStream* pObj;
    internal bool bFree;
    /// <summary>
    /// Adopts P with bFree set, marking the handle as the owner responsible for releasing it.
    /// </summary>
    internal unsafe InputStreamHandle(void* P) {
      pObj = (global::DcmInputStream*) P;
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
    /// Releases the stream, suppresses finalization and keeps this reachable until the release has
    /// finished.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }
}
