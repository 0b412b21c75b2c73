/*
 * Keeps a reference to a native object container, given either at construction or later through
 * set_obj. Dispose in either mode only clears that reference and leaves the container itself
 * undisposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace DCMTK.NET._internal {
	internal class ParameterHolder : IDisposable {
		private _i_dcmtk_object_container _obj;
		internal ParameterHolder(_i_dcmtk_object_container obj) { _obj = obj; }
		internal ParameterHolder() { _obj = null; }
		internal void set_obj(_i_dcmtk_object_container obj) { _obj = obj; }
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
			// Clearing the field leaves disposal of the container to whoever owns it.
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
	} // end of class ParameterHolder
} // end of namespace DCMTK.NET._internal
