/*
 * Keeps a managed reference to one object container set through set_obj. Disposing the holder only
 * drops that reference and never calls Dispose on the container, so the native object's release
 * depends on the container's own disposal.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using vc.cppcli.attributes.c;
using vc.cppcli.attributes.ap;
using DCMTK.NET;
using std;

namespace DCMTK.NET._internal {
  internal class ObjectContainerHolder : IDisposable {
    private _i_dcmtk_object_container _obj;
    private void _cleanup() {
      _obj = null;
    }
    internal ObjectContainerHolder() {
      _obj = null;
    }
    /// <summary>
    /// Replaces any earlier container without disposing it.
    /// </summary>
    internal void set_obj(_i_dcmtk_object_container obj) {
      _obj = obj;
    }
    private void ReleaseOnDestroy() {
      _obj = null;
    }
    private void ReleaseOnFinalize() {
      _obj = null;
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
  }
}
