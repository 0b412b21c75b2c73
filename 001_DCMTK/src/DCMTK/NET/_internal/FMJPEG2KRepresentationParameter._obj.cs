/*
 * Owns a raw pointer to a native FMJPEG2KRepresentationParameter and exposes it as void* through
 * get_obj. The pointer either comes from a caller through the void* constructor, which casts it
 * without checking, or starts null. Both dispose paths run _cleanup, and Dispose then suppresses
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace DCMTK.NET._internal {
	internal partial class Jpeg2KParameterHandle : _i_dcmtk_object_container, IDisposable {
		internal unsafe global::FMJPEG2KRepresentationParameter* pObj;
		internal bool bFree;
		internal unsafe Jpeg2KParameterHandle(void* P) { pObj = (global::FMJPEG2KRepresentationParameter*) P; bFree = true; }
		internal unsafe Jpeg2KParameterHandle() { pObj = null; bFree = true; }
		public unsafe virtual void* get_obj() {
			return pObj;
		}
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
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
	} // end of class Jpeg2KParameterHandle
} // end of namespace DCMTK.NET._internal
