/*
 * Forwards the rendering and output calls of a DicomImage to native code through the holder's
 * pointer. The three write helpers differ only in the format code they pass to WriteFile.
 * WriteFile converts the file name to an ANSI string for the native call and frees it afterwards.
 * Native integer results are returned unchanged.
 */
using System;
using System.Runtime.InteropServices;
using DCMTK.NET._internal;

namespace DCMTK.NET
{
	public partial class DicomImage
	{
		/// <summary>
		/// Renders the image held by a dataset (an item read from a file). flags, fstart and fcount
		/// are passed on as they are; fcount 0 processes every frame.
		/// </summary>
		public DicomImage(DcmObject @object, E_TransferSyntax xfer, uint flags = 0u, uint fstart = 0u, uint fcount = 0u)
		{
			this._obj = new DicomImageHandle();
			this._dcmtk = new DicomImageHolder();
			this.InitObj(@object, xfer, flags, fstart, fcount);
			// The source dataset is kept reachable until InitObj has finished with its native
			// pointer.
			GC.KeepAlive(@object);
		}

		public int processNextFrames(uint fcount)
		{
			int result;
			unsafe
			{
				result = Module1.ProcessNextFrames(this._dcmtk.obj(), fcount);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int getOutputData(IntPtr buffer, uint size, int bits, uint frame, int planar)
		{
			int result;
			unsafe
			{
				// Fills the caller's buffer, which must hold getOutputDataSize(bits) bytes.
				result = Module1.GetOutputData(this._dcmtk.obj(), buffer.ToPointer(), size, bits, frame, planar);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint createWindowsDIB(IntPtr data, uint size, uint frame, int bits, int upsideDown, int padding)
		{
			uint result;
			unsafe
			{
				// data is passed as a raw pointer together with size. The caller must keep that
				// memory allocated and fixed for the whole call.
				result = Module1.CreateWindowsDIB(this._dcmtk.obj(), data.ToPointer(), size, frame, bits, upsideDown, padding);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int writeImageToDataset(DcmItem dataset, int mode, int planar)
		{
			int result;
			unsafe
			{
				result = Module1.WriteImageToDataset(this._dcmtk.obj(), dataset._dcmtk.op_Implicit(), mode, planar);
			}
			GC.KeepAlive(dataset);
			GC.KeepAlive(this);
			return result;
		}

		public int writePPM(string filename, int bits, uint frame)
		{
			return this.WriteFile(filename, bits, frame, 0);
		}

		public int writeRawPPM(string filename, int bits, uint frame)
		{
			return this.WriteFile(filename, bits, frame, 1);
		}

		public int writeBMP(string filename, int bits, uint frame)
		{
			return this.WriteFile(filename, bits, frame, 2);
		}

		/// <summary>format: 0 plain PPM/PGM, 1 binary PPM/PGM, 2 BMP</summary>
		private int WriteFile(string filename, int bits, uint frame, int format)
		{
			int result;
			// Characters that the system ANSI code page cannot represent do not survive this
			// conversion. The finally frees the copy even when the native write throws.
			IntPtr name = Marshal.StringToHGlobalAnsi(filename);
			try
			{
				unsafe
				{
					result = Module1.WriteImageFile(this._dcmtk.obj(), (sbyte*)name, bits, frame, format);
				}
			}
			finally
			{
				Marshal.FreeHGlobal(name);
			}
			GC.KeepAlive(this);
			return result;
		}
	}
}
