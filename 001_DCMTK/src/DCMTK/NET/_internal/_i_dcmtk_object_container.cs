/*
 * Defines the owning containers and the pointer holders behind the managed wrappers. A container
 * keeps one native pointer and a bFree flag. Its _cleanup calls a native helper, frees the raw
 * block with its allocation size, or does both, and then nulls pObj so that a second cleanup does
 * nothing. In TagKeyObject, VRObject, ConditionObject, ObjectHandle and LossyParameterHandle,
 * Dispose(bool) cleans up whatever the value of disposing. Holders keep only a container
 * reference, read the pointer through get_obj on each call, and drop the reference on Dispose.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace DCMTK.NET._internal {
  /// <summary>
  /// A container owns one native block (pObj) and frees it in _cleanup when bFree is set. Every
  /// accessor handle of a managed object reads its pointer through get_obj.
  /// </summary>
  internal interface _i_dcmtk_object_container {
    /// <summary>
    /// Returns the raw pointer, which is null before construction and after cleanup. Callers cast
    /// it to the type they expect.
    /// </summary>
    unsafe void* get_obj();
  }

  internal class TagKeyObject : _i_dcmtk_object_container, IDisposable {
    internal unsafe global::DcmTagKey* pObj;
    internal bool bFree;
    /// <summary>
    /// Cleanup runs only when bFree is true and pObj is non-null. With bFree false, nothing is
    /// freed and pObj is left as it is.
    /// </summary>
    private unsafe void _cleanup() {
      if (bFree) {
        global::DcmTagKey* d = pObj;
        if (0 != (long) d) {
          // DcmTag and DcmDictEntry share this container: the virtual destructor frees any of them
          Module1.DeleteTagKey(d);
          pObj = null;
        }
      }
    }
    internal unsafe TagKeyObject() {
      pObj = null;
      // A container created here owns by default whatever it will hold.
      bFree = true;
    }
    public virtual unsafe void* get_obj() {
      return pObj;
    }
    [HandleProcessCorruptedStateExceptions()]protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      _cleanup();
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

  internal class VRObject : _i_dcmtk_object_container, IDisposable {
    internal unsafe global::DcmVR* pObj;
    internal bool bFree;
    private unsafe void _cleanup() {
      if (bFree) {
        global::DcmVR* d = pObj;
        if (0 != (long) d) {
          // Frees the 4-byte block raw, with no destructor call. The size must match the one used
          // at allocation.
          Module1.delete(d, 4u);
          pObj = null;
        }
      }
    }
    internal unsafe VRObject() {
      pObj = null;
      bFree = true;
    }
    public virtual unsafe void* get_obj() {
      return pObj;
    }
    [HandleProcessCorruptedStateExceptions()]protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      _cleanup();
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

  internal class ConditionObject : _i_dcmtk_object_container, IDisposable {
    internal unsafe global::OFCondition* pObj;
    internal bool bFree;
    private unsafe void _cleanup() {
      if (bFree) {
        global::OFCondition* d = pObj;
        if (0 != (long) d) {
          Module1.delete(d, 8u);
          pObj = null;
        }
      }
    }
    internal unsafe ConditionObject() {
      pObj = null;
      bFree = true;
    }
    public virtual unsafe void* get_obj() {
      return pObj;
    }
    [HandleProcessCorruptedStateExceptions()]protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      _cleanup();
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

  /// <summary>
  /// This is the container shared by every DcmObject subclass. DcmObject creates it, and the
  /// concrete subclass's InitObj fills pObj.
  /// </summary>
  internal class ObjectHandle : _i_dcmtk_object_container, IDisposable {
    internal unsafe global::DcmObject* pObj;
    internal bool bFree;
    private unsafe void _cleanup() {
      if (bFree) {
        global::DcmObject* d = pObj;
        if (0 != (long) d) {
          // Every element, item and sequence shares this container: the virtual destructor frees any of them
          Module1.DeleteObject(d);
          pObj = null;
        }
      }
    }
    internal unsafe ObjectHandle() {
      pObj = null;
      bFree = true;
    }
    public virtual unsafe void* get_obj() {
      return pObj;
    }
    [HandleProcessCorruptedStateExceptions()]protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      _cleanup();
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

  /// <summary>
  /// No constructor sets bFree, so it starts false. _cleanup frees nothing until a caller sets it
  /// to true.
  /// </summary>
  internal class LossyParameterHandle : _i_dcmtk_object_container, IDisposable {
    internal unsafe global::DJ_RPLossy* pObj;
    internal bool bFree;
    private unsafe void _cleanup() {
      if (bFree) {
        global::DJ_RPLossy* d = pObj;
        if (0 != (long) d) {
          Module1.delete(d, 16u);
          pObj = null;
        }
      }
    }
    public virtual unsafe void* get_obj() {
      return pObj;
    }
    [HandleProcessCorruptedStateExceptions()]protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      _cleanup();
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

  /// <summary>
  /// Holds only a container reference. Dispose clears it without freeing anything.
  /// </summary>
  internal class LossyParameterHolder : IDisposable {
    private _i_dcmtk_object_container _obj;
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      _obj = null;
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

  internal class DicomDirHolder : IDisposable {
    private _i_dcmtk_object_container _obj;
    /// <summary>
    /// Throws NullReferenceException if set_obj was never called or Dispose has already run.
    /// </summary>
    private unsafe global::DicomDirInterface* _ptr() { void* ret = _obj.get_obj(); GC.KeepAlive(this); return (global::DicomDirInterface*) ret; }
    internal DicomDirHolder() { _obj = null; }
    internal void set_obj(_i_dcmtk_object_container obj) { _obj = obj; }
    internal unsafe global::DicomDirInterface* obj() { return _ptr(); }
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      _obj = null;
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

  internal partial class DicomImageHandle {
    private unsafe void _cleanup() {
      if (bFree && pObj != null) {
        // DeleteDicomImage is called first, and the 20-byte block is then freed with its
        // allocation size.
        Module1.DeleteDicomImage(pObj);
        Module1.delete(pObj, 20u);
        pObj = null;
      }
    }
  }

  internal partial class DicomDirHandle {
    private unsafe void _cleanup() {
      if (bFree && pObj != null) {
        // The interface is cleared before its 32-byte block is freed. pObj is then nulled, so a
        // repeat call does nothing.
        Module1.ClearDicomDirInterface(pObj);
        Module1.delete(pObj, 32u);
        pObj = null;
      }
    }
  }

  internal partial class Jpeg2KParameterHandle {
    private unsafe void _cleanup() {
      if (bFree && pObj != null) {
        // Freed as a raw 16-byte block, with no other native call first.
        Module1.delete(pObj, 16u);
        pObj = null;
      }
    }
  }

  internal partial class InputStreamHandle {
    private unsafe void _cleanup() {
      if (bFree && pObj != null) {
        // The virtual destructor closes the file of a file stream
        Module1.DeleteInputStream(pObj);
        pObj = null;
      }
    }
  }
}
