/*
 * Tears down a JPEG 2000 representation parameter's wrapper state. When disposing is true it
 * releases the base object, then the holder, then the handle; when it is false it only calls
 * base.Dispose(false).
 */
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace DCMTK.NET {
	public class FMJPEG2KRepresentationParameter : DcmRepresentationParameter {
		private protected readonly DCMTK.NET._internal.Jpeg2KParameterHandle _obj;
		internal readonly DCMTK.NET._internal.ParameterHolder _dcmtk;
		public void Placeholder() {}
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				// The nested finally blocks let the holder and the handle still be disposed if
				// base.Dispose or the holder's Dispose throws.
				try {
				} finally { try {
				base.Dispose(true);
				} finally { try {
				_dcmtk.Dispose();
				} finally { try {
				_obj.Dispose();
				} finally {}}}}
				return;
			}
			base.Dispose(false);
		}
	} // end of class FMJPEG2KRepresentationParameter
} // end of namespace DCMTK.NET
