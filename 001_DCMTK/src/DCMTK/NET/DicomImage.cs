/*
 * Wraps a native DICOM image object in a managed class. InitObj allocates and constructs the
 * native image from a DcmObject, stores its pointer in the _obj handle, and registers that handle
 * with the _dcmtk holder. Most other members get the pointer through _dcmtk.obj() and forward to a
 * Module1 native function, then return its result unchanged or convert native enums and C strings
 * to managed types. A few members read fields at fixed byte offsets of the native object instead;
 * those that use the inner image pointer return 0 when it is zero. Native calls are followed by
 * GC.KeepAlive, and Dispose releases the holder before the handle.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using DCMTK.NET._internal;

namespace DCMTK.NET
{
	public partial class DicomImage : IDisposable
	{

		/// <summary>
		/// Builds the native image for a DcmObject and attaches it to this wrapper; all later
		/// members depend on the pointer this stores.
		/// </summary>
		void InitObj(DcmObject @object, E_TransferSyntax xfer, uint flags, uint fstart, uint fcount)
		{
			unsafe
			{
				// The raw block is 20 bytes, and the cleanup in the finally block frees it with
				// the same size, so the two numbers must change together.
				void* ptr = Module1.@new(20u);
				// The flag turns true only after construction returns. The finally block therefore
				// frees the raw block only when an exception leaves the try early: a finished
				// object is not freed, and a failed one is not leaked.
				bool flag = false;
				global::DicomImage* ptr2;
				try
				{
					// If the allocation yields null, no construction is attempted and a null
					// pointer is stored, so later calls pass a null native object to Module1.
					if (ptr != null)
					{
						ptr2 = Module1.CreateDicomImageFromObject((global::DicomImage*)ptr, @object._dcmtk.op_Implicit(), (global::E_TransferSyntax)xfer, flags, fstart, fcount);
						flag = true;
					}
					else
					{
						ptr2 = null;
						flag = true;
					}
				}
				finally
				{
					if (!flag)
					{
						Module1.delete(ptr, 20u);
					}
				}
				// The pointer goes into the handle before set_obj runs, so the holder receives a
				// handle that already carries the new object.
				this._obj.pObj = ptr2;
				this._dcmtk.set_obj(this._obj);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Supplies the native pointer through obj() to every wrapper call below; Dispose disposes
		/// it first.
		/// </summary>
		internal readonly DicomImageHolder _dcmtk;
		/// <summary>
		/// Carries the native pointer written by InitObj; Dispose disposes it after the holder,
		/// even if disposing the holder throws.
		/// </summary>
		private protected readonly DicomImageHandle _obj;
		/// <summary>
		/// Forwards with a frame count of 0u to the overload that takes the count.
		/// </summary>
		public int processNextFrames()
		{
			return this.processNextFrames(0u);
		}

		public int getDepth()
		{
			int result;
			unsafe
			{
				result = Module1.GetDepth(this._dcmtk.obj());
			}
			// Keeps the wrapper reachable until the native call has returned, so the object behind
			// the pointer cannot be reclaimed while native code is still using it.
			GC.KeepAlive(this);
			return result;
		}

		public double getWidthHeightRatio()
		{
			double result;
			unsafe
			{
				result = Module1.GetWidthHeightRatio(this._dcmtk.obj());
			}
			GC.KeepAlive(this);
			return result;
		}

		public double getHeightWidthRatio()
		{
			double result;
			unsafe
			{
				result = Module1.GetHeightWidthRatio(this._dcmtk.obj());
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setWidthHeightRatio(double ratio)
		{
			int result;
			unsafe
			{
				// Reads a 32-bit value at byte offset 16 of the native object and treats it as the
				// inner DiImage pointer; zero means there is no inner image.
				uint image = (uint)(*(int*)((byte*)this._dcmtk.obj() + 16));
				if (image != 0u)
				{
					result = Module1.SetWidthHeightRatio((global::DiImage*)image, ratio);
				}
				else
				{
					// With no inner image, the native function is not called and 0 is returned.
					result = 0;
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setHeightWidthRatio(double ratio)
		{
			int result;
			unsafe
			{
				// Uses the same offset-16 inner-image read and zero check as setWidthHeightRatio.
				uint image = (uint)(*(int*)((byte*)this._dcmtk.obj() + 16));
				if (image != 0u)
				{
					result = Module1.SetHeightWidthRatio((global::DiImage*)image, ratio);
				}
				else
				{
					result = 0;
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		public int isOutputValueUnused(uint value)
		{
			int result;
			unsafe
			{
				result = Module1.IsOutputValueUnused(this._dcmtk.obj(), value);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint getOutputDataSize()
		{
			uint result;
			unsafe
			{
				// Passes 0 for bits, the same default the one-argument overload would receive.
				result = Module1.GetOutputDataSize(this._dcmtk.obj(), 0);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint getOutputDataSize(int bits)
		{
			uint result;
			unsafe
			{
				result = Module1.GetOutputDataSize(this._dcmtk.obj(), bits);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int getOutputData(IntPtr buffer, uint size)
		{
			// Forwards to the five-argument overload with bits 0, frame 0u and planar 0.
			return this.getOutputData(buffer, size, 0, 0u, 0);
		}

		public IntPtr getOutputData()
		{
			return this.getOutputData(0, 0u, 0);
		}

		public IntPtr getOutputData(int bits, uint frame, int planar)
		{
			IntPtr result;
			unsafe
			{
				// Wraps the native pointer unchanged; no buffer is copied here.
				IntPtr intPtr = new IntPtr(Module1.GetOutputData(this._dcmtk.obj(), bits, frame, planar));
				IntPtr intPtr2 = intPtr;
				// KeepAlive runs before the result is assigned, which has the same effect as
				// placing it at the end.
				GC.KeepAlive(this);
				result = intPtr2;
			}
			return result;
		}

		public int isMonochrome()
		{
			int result;
			unsafe
			{
				// Reads the int at byte offset 8, the same field getPhotometricInterpretation
				// returns. A value of 2 or 3 gives 1; any other value, for example 4, gives 0.
				switch (*(int*)((byte*)this._dcmtk.obj() + 8))
				{
				case 2:
				case 3:
					result = 1;
					break;
				default:
					result = 0;
					break;
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		public EP_Interpretation getPhotometricInterpretation()
		{
			EP_Interpretation result;
			unsafe
			{
				// The raw int is cast to the managed enum without a range check, so any stored
				// value passes through.
				int num = *(int*)((byte*)this._dcmtk.obj() + 8);
				GC.KeepAlive(this);
				result = (EP_Interpretation)num;
			}
			return result;
		}

		public int setNoDisplayFunction()
		{
			int result;
			unsafe
			{
				result = Module1.SetNoDisplayFunction(this._dcmtk.obj());
			}
			GC.KeepAlive(this);
			return result;
		}

		public int deleteDisplayLUT()
		{
			int result;
			unsafe
			{
				// Passes bits 0 as the default.
				result = Module1.DeleteDisplayLut(this._dcmtk.obj(), 0);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int deleteDisplayLUT(int bits)
		{
			int result;
			unsafe
			{
				result = Module1.DeleteDisplayLut(this._dcmtk.obj(), bits);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setNoVoiTransformation()
		{
			int result;
			unsafe
			{
				result = Module1.SetNoVoiTransformation(this._dcmtk.obj());
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setMinMaxWindow()
		{
			int result;
			unsafe
			{
				// Passes index 0 as the default.
				result = Module1.SetMinMaxWindow(this._dcmtk.obj(), 0);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setMinMaxWindow(int idx)
		{
			int result;
			unsafe
			{
				result = Module1.SetMinMaxWindow(this._dcmtk.obj(), idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setHistogramWindow()
		{
			int result;
			unsafe
			{
				// The default histogram threshold is 0.05.
				result = Module1.SetHistogramWindow(this._dcmtk.obj(), 0.05);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setHistogramWindow(double thresh)
		{
			int result;
			unsafe
			{
				result = Module1.SetHistogramWindow(this._dcmtk.obj(), thresh);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setRoiWindow(uint left_pos, uint top_pos, uint width, uint height)
		{
			int result;
			unsafe
			{
				// Applies to frame 0 when no frame is given.
				result = Module1.SetRoiWindow(this._dcmtk.obj(), left_pos, top_pos, width, height, 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setRoiWindow(uint left_pos, uint top_pos, uint width, uint height, uint frame)
		{
			int result;
			unsafe
			{
				result = Module1.SetRoiWindow(this._dcmtk.obj(), left_pos, top_pos, width, height, frame);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setWindow(double center, double width)
		{
			int result;
			unsafe
			{
				// This overload takes an explicit center and width; the uint overload below
				// selects a stored window by index instead.
				result = Module1.SetWindow(this._dcmtk.obj(), center, width);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setWindow(uint window)
		{
			int result;
			unsafe
			{
				result = Module1.SetWindow(this._dcmtk.obj(), window);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint getWindowCount()
		{
			uint result;
			unsafe
			{
				result = Module1.GetWindowCount(this._dcmtk.obj());
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setVoiLutFunction(EF_VoiLutFunction function)
		{
			int result;
			unsafe
			{
				result = Module1.SetVoiLutFunction(this._dcmtk.obj(), (global::EF_VoiLutFunction)function);
			}
			GC.KeepAlive(this);
			return result;
		}

		public EF_VoiLutFunction getVoiLutFunction()
		{
			EF_VoiLutFunction result;
			unsafe
			{
				global::EF_VoiLutFunction function = Module1.GetVoiLutFunction(this._dcmtk.obj());
				GC.KeepAlive(this);
				result = (EF_VoiLutFunction)function;
			}
			return result;
		}

		public int setVoiLut(uint table)
		{
			int result;
			unsafe
			{
				// Defaults the descriptor mode to ELM_UseValue.
				result = Module1.SetVoiLut(this._dcmtk.obj(), table, global::EL_BitsPerTableEntry.ELM_UseValue);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setVoiLut(uint table, EL_BitsPerTableEntry descripMode)
		{
			int result;
			unsafe
			{
				result = Module1.SetVoiLut(this._dcmtk.obj(), table, (global::EL_BitsPerTableEntry)descripMode);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setVoiLut(DcmUnsignedShort data, DcmUnsignedShort descriptor)
		{
			// Forwards with no explanation and ELM_UseValue.
			return this.setVoiLut(data, descriptor, null, EL_BitsPerTableEntry.ELM_UseValue);
		}

		public int setVoiLut(DcmUnsignedShort data, DcmUnsignedShort descriptor, DcmLongString explanation, EL_BitsPerTableEntry descripMode)
		{
			int result;
			unsafe
			{
				global::DcmLongString* nativeExplanation;
				// A null explanation becomes a null native pointer. data and descriptor are
				// dereferenced without a check, so passing null for either throws
				// NullReferenceException.
				if (null == explanation)
				{
					nativeExplanation = null;
				}
				else
				{
					nativeExplanation = explanation._dcmtk.op_Implicit();
				}
				result = Module1.SetVoiLut(this._dcmtk.obj(), data._dcmtk.obj(), descriptor._dcmtk.obj(), nativeExplanation, (global::EL_BitsPerTableEntry)descripMode);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint getVoiLutCount()
		{
			uint result;
			unsafe
			{
				result = Module1.GetVoiLutCount(this._dcmtk.obj());
			}
			GC.KeepAlive(this);
			return result;
		}

		public string getVoiTransformationExplanation()
		{
			string result;
			unsafe
			{
				// Bytestring turns the returned native string into a managed string before
				// KeepAlive runs.
				string bytestring = Module1.Bytestring(Module1.GetVoiTransformationExplanation(this._dcmtk.obj()));
				GC.KeepAlive(this);
				result = bytestring;
			}
			return result;
		}

		public string getModalityLutExplanation()
		{
			string result;
			unsafe
			{
				string bytestring = Module1.Bytestring(Module1.GetModalityLutExplanation(this._dcmtk.obj()));
				GC.KeepAlive(this);
				result = bytestring;
			}
			return result;
		}

		public int setPolarity(EP_Polarity polarity)
		{
			int result;
			unsafe
			{
				// Uses the same offset-16 inner-image read as the ratio setters, returning 0 when
				// there is no inner image.
				uint image = (uint)(*(int*)((byte*)this._dcmtk.obj() + 16));
				if (image != 0u)
				{
					result = Module1.SetImagePolarity((global::DiImage*)image, (global::EP_Polarity)polarity);
				}
				else
				{
					result = 0;
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setHardcopyParameters(uint min, uint max, uint reflect, uint illumin)
		{
			int result;
			unsafe
			{
				// The four values are passed to the native call in their declared order.
				result = Module1.SetHardcopyParameters(this._dcmtk.obj(), min, max, reflect, illumin);
			}
			GC.KeepAlive(this);
			return result;
		}

		public ES_PresentationLut getPresentationLutShape()
		{
			ES_PresentationLut result;
			unsafe
			{
				global::ES_PresentationLut es_PresentationLut = Module1.GetPresentationLutShape(this._dcmtk.obj());
				GC.KeepAlive(this);
				result = (ES_PresentationLut)es_PresentationLut;
			}
			return result;
		}

		public int setPresentationLutShape(ES_PresentationLut shape)
		{
			int result;
			unsafe
			{
				result = Module1.SetPresentationLutShape(this._dcmtk.obj(), (global::ES_PresentationLut)shape);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int setPresentationLut(DcmUnsignedShort data, DcmUnsignedShort descriptor)
		{
			// Forwards with no explanation and ELM_UseValue.
			return this.setPresentationLut(data, descriptor, null, EL_BitsPerTableEntry.ELM_UseValue);
		}

		public int setPresentationLut(DcmUnsignedShort data, DcmUnsignedShort descriptor, DcmLongString explanation, EL_BitsPerTableEntry descripMode)
		{
			int result;
			unsafe
			{
				global::DcmLongString* nativeExplanation;
				// A null explanation becomes a null native pointer, as in setVoiLut; data and
				// descriptor must not be null.
				if (null == explanation)
				{
					nativeExplanation = null;
				}
				else
				{
					nativeExplanation = explanation._dcmtk.op_Implicit();
				}
				result = Module1.SetPresentationLut(this._dcmtk.obj(), data._dcmtk.obj(), descriptor._dcmtk.obj(), nativeExplanation, (global::EL_BitsPerTableEntry)descripMode);
			}
			GC.KeepAlive(this);
			return result;
		}

		public string getPresentationLutExplanation()
		{
			string result;
			unsafe
			{
				string bytestring = Module1.Bytestring(Module1.GetPresentationLutExplanation(this._dcmtk.obj()));
				GC.KeepAlive(this);
				result = bytestring;
			}
			return result;
		}

		public int setInversePresentationLut(DcmUnsignedShort data, DcmUnsignedShort descriptor)
		{
			// Forwards with ELM_UseValue as the descriptor mode.
			return this.setInversePresentationLut(data, descriptor, EL_BitsPerTableEntry.ELM_UseValue);
		}

		public int setInversePresentationLut(DcmUnsignedShort data, DcmUnsignedShort descriptor, EL_BitsPerTableEntry descripMode)
		{
			int result;
			unsafe
			{
				// Unlike setPresentationLut, this call takes no explanation argument.
				result = Module1.SetInversePresentationLut(this._dcmtk.obj(), data._dcmtk.obj(), descriptor._dcmtk.obj(), (global::EL_BitsPerTableEntry)descripMode);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int removeOverlay(uint group)
		{
			int result;
			unsafe
			{
				result = Module1.RemoveOverlay(this._dcmtk.obj(), group);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int removeAllOverlays()
		{
			int result;
			unsafe
			{
				result = Module1.RemoveAllOverlays(this._dcmtk.obj());
			}
			GC.KeepAlive(this);
			return result;
		}

		public int isOverlayVisible(uint plane)
		{
			int result;
			unsafe
			{
				// Overload without an index passes 0u.
				result = Module1.IsOverlayVisible(this._dcmtk.obj(), plane, 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int isOverlayVisible(uint plane, uint idx)
		{
			int result;
			unsafe
			{
				result = Module1.IsOverlayVisible(this._dcmtk.obj(), plane, idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int showOverlay(uint plane)
		{
			int result;
			unsafe
			{
				result = Module1.ShowOverlay(this._dcmtk.obj(), plane, 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int showOverlay(uint plane, uint idx)
		{
			int result;
			unsafe
			{
				result = Module1.ShowOverlay(this._dcmtk.obj(), plane, idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int showAllOverlays(EM_Overlay mode)
		{
			int result;
			unsafe
			{
				// Defaults are fore 1.0, thresh 0.5 and index 0u.
				result = Module1.ShowAllOverlays(this._dcmtk.obj(), (global::EM_Overlay)mode, 1.0, 0.5, 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int showAllOverlays(EM_Overlay mode, double fore, double thresh, uint idx)
		{
			int result;
			unsafe
			{
				result = Module1.ShowAllOverlays(this._dcmtk.obj(), (global::EM_Overlay)mode, fore, thresh, idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int showAllOverlays()
		{
			int result;
			unsafe
			{
				// Without a mode, a different native overload is called that takes only the index.
				result = Module1.ShowAllOverlays(this._dcmtk.obj(), 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int showAllOverlays(uint idx)
		{
			int result;
			unsafe
			{
				result = Module1.ShowAllOverlays(this._dcmtk.obj(), idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int hideOverlay(uint plane)
		{
			int result;
			unsafe
			{
				result = Module1.HideOverlay(this._dcmtk.obj(), plane, 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int hideOverlay(uint plane, uint idx)
		{
			int result;
			unsafe
			{
				result = Module1.HideOverlay(this._dcmtk.obj(), plane, idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int hideAllOverlays()
		{
			int result;
			unsafe
			{
				// Passes index 0u.
				result = Module1.HideAllOverlays(this._dcmtk.obj(), 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int hideAllOverlays(uint idx)
		{
			int result;
			unsafe
			{
				result = Module1.HideAllOverlays(this._dcmtk.obj(), idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int placeOverlay(uint plane, int left_pos, int top_pos)
		{
			int result;
			unsafe
			{
				// Passes index 0u after the position.
				result = Module1.PlaceOverlay(this._dcmtk.obj(), plane, left_pos, top_pos, 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int placeOverlay(uint plane, int left_pos, int top_pos, uint idx)
		{
			int result;
			unsafe
			{
				result = Module1.PlaceOverlay(this._dcmtk.obj(), plane, left_pos, top_pos, idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint getOverlayCount()
		{
			uint result;
			unsafe
			{
				// Passes index 0u.
				result = Module1.GetOverlayCount(this._dcmtk.obj(), 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint getOverlayCount(uint idx)
		{
			uint result;
			unsafe
			{
				result = Module1.GetOverlayCount(this._dcmtk.obj(), idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint getOverlayGroupNumber(uint plane)
		{
			uint result;
			unsafe
			{
				result = Module1.GetOverlayGroupNumber(this._dcmtk.obj(), plane, 0u);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint getOverlayGroupNumber(uint plane, uint idx)
		{
			uint result;
			unsafe
			{
				result = Module1.GetOverlayGroupNumber(this._dcmtk.obj(), plane, idx);
			}
			GC.KeepAlive(this);
			return result;
		}

		public string getOverlayLabel(uint plane)
		{
			// Forwards with index 0u.
			return this.getOverlayLabel(plane, 0u);
		}

		public string getOverlayLabel(uint plane, uint idx)
		{
			string result;
			unsafe
			{
				string bytestring = Module1.Bytestring(Module1.GetOverlayLabel(this._dcmtk.obj(), plane, idx));
				GC.KeepAlive(this);
				result = bytestring;
			}
			return result;
		}

		public string getOverlayDescription(uint plane)
		{
			return this.getOverlayDescription(plane, 0u);
		}

		public string getOverlayDescription(uint plane, uint idx)
		{
			string result;
			unsafe
			{
				string bytestring = Module1.Bytestring(Module1.GetOverlayDescription(this._dcmtk.obj(), plane, idx));
				GC.KeepAlive(this);
				result = bytestring;
			}
			return result;
		}

		public EM_Overlay getOverlayMode(uint plane)
		{
			EM_Overlay result;
			unsafe
			{
				global::EM_Overlay em_Overlay = Module1.GetOverlayMode(this._dcmtk.obj(), plane, 0u);
				GC.KeepAlive(this);
				result = (EM_Overlay)em_Overlay;
			}
			return result;
		}

		public EM_Overlay getOverlayMode(uint plane, uint idx)
		{
			EM_Overlay result;
			unsafe
			{
				global::EM_Overlay em_Overlay = Module1.GetOverlayMode(this._dcmtk.obj(), plane, idx);
				GC.KeepAlive(this);
				result = (EM_Overlay)em_Overlay;
			}
			return result;
		}

		public void deleteOverlayData()
		{
			unsafe
			{
				// Returns no status, so the caller cannot tell whether anything was deleted.
				Module1.DeleteOverlayData(this._dcmtk.obj());
			}
			GC.KeepAlive(this);
		}

		public int flipImage()
		{
			int result;
			unsafe
			{
				// The default flips horizontally only: horz 1, vert 0.
				result = Module1.FlipImage(this._dcmtk.obj(), 1, 0);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int flipImage(int horz, int vert)
		{
			int result;
			unsafe
			{
				result = Module1.FlipImage(this._dcmtk.obj(), horz, vert);
			}
			GC.KeepAlive(this);
			return result;
		}

		public int rotateImage(int degree)
		{
			int result;
			unsafe
			{
				// The degree value is passed unchanged; any checking happens on the native side.
				result = Module1.RotateImage(this._dcmtk.obj(), degree);
			}
			GC.KeepAlive(this);
			return result;
		}

		public uint createWindowsDIB(IntPtr data, uint size)
		{
			// Forwards with the fixed trailing values 0u, 24, 0 and 1.
			return this.createWindowsDIB(data, size, 0u, 24, 0, 1);
		}

		public int writeFrameToDataset(DcmItem dataset)
		{
			return this.writeFrameToDataset(dataset, 0, 0u, 0);
		}

		public int writeFrameToDataset(DcmItem dataset, int bits, uint frame, int planar)
		{
			int result;
			unsafe
			{
				// The dataset is converted before the inner-image check, so a null dataset throws
				// even when there is no inner image.
				global::DcmItem* ptr = dataset._dcmtk.op_Implicit();
				// Uses the same offset-16 inner-image read and zero check as the other direct
				// readers.
				uint image = (uint)(*(int*)((byte*)this._dcmtk.obj() + 16));
				if (image != 0u)
				{
					// The native call takes frame before bits, unlike this method's parameter
					// list; keep this order when editing.
					result = Module1.WriteFrameToDataset((global::DiImage*)image, ptr, frame, bits, planar);
				}
				else
				{
					result = 0;
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		public int writeImageToDataset(DcmItem dataset)
		{
			// Forwards with the fixed values 0 and 2.
			return this.writeImageToDataset(dataset, 0, 2);
		}

		public int writePPM(string filename)
		{
			// Forwards with 0 and 0u, as writeRawPPM and writeBMP below also do.
			return this.writePPM(filename, 0, 0u);
		}

		public int writeRawPPM(string filename)
		{
			return this.writeRawPPM(filename, 0, 0u);
		}

		public int writeBMP(string filename)
		{
			return this.writeBMP(filename, 0, 0u);
		}

		/// <summary>
		/// Lets this method observe corrupted-state exceptions raised inside native cleanup instead
		/// of having them bypass the finally block.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// When disposing is false, nothing is released here.
			if (disposing)
			{
				// The finally block disposes _obj even if disposing _dcmtk throws.
				try
				{
					((IDisposable)this._dcmtk).Dispose();
				}
				finally
				{
					((IDisposable)this._obj).Dispose();
				}
			}
		}

		public void Dispose()
		{
			// Releases the native resources, then tells the runtime no finalization is needed for
			// this instance.
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
