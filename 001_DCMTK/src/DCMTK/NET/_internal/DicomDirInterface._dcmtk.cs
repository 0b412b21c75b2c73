/*
 * Pairs a native DicomImage pointer with the wrapper that reads it. DicomImageHandle owns the
 * pointer and exposes it through get_obj. DicomImageHolder keeps a reference to any such container
 * and fetches and casts the pointer on every obj() call, so it always sees the handle's current
 * pointer. Disposing the holder only drops that reference, while disposing the handle runs
 * _cleanup.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace DCMTK.NET._internal {
	internal partial class DicomImageHandle : _i_dcmtk_object_container, IDisposable {
		internal unsafe global::DicomImage* pObj;
		/// <summary>
		/// Both constructors set this to true.
		/// </summary>
		internal bool bFree;
		internal unsafe DicomImageHandle(void* P) { pObj = (global::DicomImage*) P; bFree = true; }
		internal unsafe DicomImageHandle() { pObj = null; bFree = true; }
		public unsafe virtual void* get_obj() {
			return pObj;
		}
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
			// The true and false paths both run _cleanup, so disposal from a finalizer does the
			// same work as explicit disposal.
			if (disposing) {
				_cleanup();
				return;
			}
			_cleanup();
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	} // end of class DicomImageHandle
	internal class DicomImageHolder : IDisposable {
		private _i_dcmtk_object_container _obj;
		/// <summary>
		/// Throws NullReferenceException if no container has been set, as after the parameterless
		/// constructor or after Dispose.
		/// </summary>
		private unsafe global::DicomImage* _ptr() { void* ret = _obj.get_obj(); GC.KeepAlive(this); return (global::DicomImage*) ret
			; }
		internal DicomImageHolder(_i_dcmtk_object_container obj) { _obj = obj; }
		internal DicomImageHolder() { _obj = null; }
		internal void set_obj(_i_dcmtk_object_container obj) { _obj = obj; }
		internal unsafe global::DicomImage* obj() { return _ptr(); }
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				_obj = null;
				return;
			}
			_obj = null;
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	} // end of class DicomImageHolder
} // end of namespace DCMTK.NET._internal
