/*
 * Wraps a native DicomDirInterface object for .NET. The constructor creates a handle and a holder,
 * and InitObj then allocates and constructs the native object, stores its pointer in the handle
 * and links the holder to that handle. Every later method reaches the native object through the
 * holder's obj(), either reading a flag byte directly or calling a native function. Each method
 * calls GC.KeepAlive so this wrapper stays reachable until that work ends. Dispose drops the
 * holder before the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace DCMTK.NET {
	public class DicomDirInterface : IDisposable {
		/// <summary>
		/// AP_Default has the same value as AP_GeneralPurpose (0), so the two compare equal and
		/// cannot be told apart once stored.
		/// </summary>
		public enum E_ApplicationProfile : int {
			AP_GeneralPurpose = 0,
			AP_Default = 0,
			AP_GeneralPurposeDVD = 1,
			AP_GeneralPurposeMIME = 2,
			AP_USBandFlash = 3,
			AP_MPEG2MPatMLDVD = 4,
			AP_BasicCardiac = 5,
			AP_XrayAngiographic = 6,
			AP_XrayAngiographicDVD = 7,
			AP_DentalRadiograph = 8,
			AP_CTandMR = 9,
			AP_UltrasoundIDSF = 10,
			AP_UltrasoundSCSF = 11,
			AP_UltrasoundCCSF = 12,
			AP_UltrasoundIDMF = 13,
			AP_UltrasoundSCMF = 14,
			AP_UltrasoundCCMF = 15,
			AP_TwelveLeadECG = 16,
			AP_HemodynamicWaveform = 17,
		}
		/// <summary>
		/// Owns the raw native pointer, which InitObj writes once; Dispose disposes it after the
		/// holder.
		/// </summary>
		private protected readonly DCMTK.NET._internal.DicomDirHandle _obj;
		/// <summary>
		/// Every method gets the native pointer through this holder's obj(), and InitObj links the
		/// holder to _obj.
		/// </summary>
		internal readonly DCMTK.NET._internal.DicomDirHolder _dcmtk;
		/// <summary>
		/// Order matters here: both wrappers must exist before InitObj runs, because it writes into
		/// _obj and hands _obj to _dcmtk.
		/// </summary>
		public DicomDirInterface() {
			_obj = new DCMTK.NET._internal.DicomDirHandle();
			_dcmtk = new DCMTK.NET._internal.DicomDirHolder();
			InitObj();
		}
		private unsafe void InitObj() {
			// Requests 32 bytes of native memory; the same size is passed to delete if
			// construction fails.
			global::DicomDirInterface* allocated = (global::DicomDirInterface*)Module1.@new(32u);
			bool constructed = false;
			global::DicomDirInterface* result = null;
			try {
				// A null allocation skips construction and leaves result null, yet constructed is
				// still set to true, so nothing is freed and the handle ends up holding a null
				// pointer.
				if (allocated != null) {
					result = Module1.ConstructDicomDirInterface(allocated);
				}
				constructed = true;
			} finally {
				if (!constructed) {
					Module1.delete(allocated, 32u);
				}
			}
			_obj.pObj = result;
			_dcmtk.set_obj(_obj);
			// Keeps this wrapper reachable until the pointer has been stored in the handle and
			// linked to the holder.
			GC.KeepAlive(this);
		}
		/// <summary>
		/// Passes the native pointer to ClearDicomDirInterface; the handle and holder themselves
		/// are left as they are.
		/// </summary>
		public unsafe void cleanup() {
			Module1.ClearDicomDirInterface(_dcmtk.obj());
			GC.KeepAlive(this);
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool isDicomDirValid() {
			bool ret = Module1.IsDicomDirValid(_dcmtk.obj());
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool abortMode() {
			// Reads the byte at offset 16 of the native object and treats any nonzero value as
			// true. The getters below do the same at fixed offsets 17 to 25 without calling native
			// code, so they depend on the native object's memory layout.
			bool ret = ((byte*)_dcmtk.obj())[16] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool mapFilenamesMode() {
			bool ret = ((byte*)_dcmtk.obj())[17] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool inventMode() {
			bool ret = ((byte*)_dcmtk.obj())[18] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool inventPatientIDMode() {
			bool ret = ((byte*)_dcmtk.obj())[19] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool retiredSOPClassSupport() {
			bool ret = ((byte*)_dcmtk.obj())[20] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool iconImageMode() {
			// Uses offset 25, the highest offset read by these getters.
			bool ret = ((byte*)_dcmtk.obj())[25] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool encodingCheck() {
			bool ret = ((byte*)_dcmtk.obj())[21] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool resolutionCheck() {
			bool ret = ((byte*)_dcmtk.obj())[22] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool transferSyntaxCheck() {
			bool ret = ((byte*)_dcmtk.obj())[23] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool consistencyCheck() {
			bool ret = ((byte*)_dcmtk.obj())[24] != 0;
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool enableAbortMode([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.EnableAbortMode(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool enableMapFilenamesMode([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.EnableMapFilenamesMode(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool enableInventMode([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.EnableInventMode(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool enableInventPatientIDMode([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.EnableInventPatientIDMode(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool enableRetiredSOPClassSupport([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.EnableRetiredSOPClassSupport(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool enableIconImageMode([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.EnableIconImageMode(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool disableEncodingCheck([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.DisableEncodingCheck(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool disableResolutionCheck([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.DisableResolutionCheck(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool disableTransferSyntaxCheck([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.DisableTransferSyntaxCheck(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool disableConsistencyCheck([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool newMode) {
			bool ret = Module1.DisableConsistencyCheck(_dcmtk.obj(), newMode);
			GC.KeepAlive(this);
			return ret;
		}
		public void Placeholder() {
		}
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				// The empty try and nested finally blocks make each Dispose run even if the one
				// before it throws. The holder is dropped first, so it no longer refers to the
				// handle once the handle is disposed.
				try {
				} finally { try {
				_dcmtk.Dispose();
				} finally { try {
				_obj.Dispose();
				} finally {}}}
				return;
			}
		}
		/// <summary>
		/// SuppressFinalize runs after Dispose(true), so a finalizer in a derived class is not run
		/// for an object that is already released.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	} // end of class DicomDirInterface
} // end of namespace DCMTK.NET
