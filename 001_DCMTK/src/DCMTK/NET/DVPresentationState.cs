/*
 * Exposes a native presentation state to .NET by passing the pointer from _dcmtk.obj() to a
 * matching DVPresentationState__ native function in each method and converting what comes back.
 * Native char pointers become managed strings through Marshal.PtrToStringAnsi, which yields null
 * for a null pointer. Native object pointers become DVPSTextObject, DVPSGraphicObject, DVPSCurve,
 * DVPSDisplayedArea or DVPSSoftcopyVOI wrappers, or null when the native side returns null.
 * Shorter overloads fill in default arguments and forward to fuller ones. Dispose releases the
 * base class first and the native holder last.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DCMTK.NET
{
    /// <summary>
    /// Wraps the native class <c>DVPresentationState</c>.
    /// </summary>
    public unsafe partial class DVPresentationState : DcmPresentationState
    {
        private DiDisplayFunction[] dispFunc;

        /// <summary>
        /// Holds the native object: obj() supplies the instance pointer passed as the first
        /// argument of every native call below, and Dispose(true) releases the holder.
        /// </summary>
        internal readonly _internal.NativeHolder _dcmtk;

        /// <exclude />
        public override void clear() {
            DVPresentationState__clear(_dcmtk.obj());
        }

        /// <exclude />
        public override OFCondition createFromImage(DcmItem dset) {
            // Supplies the defaults: copy overlays, prefer a VOI LUT, true for the three flags,
            // two graphic layers, and null for the last three arguments.
            return createFromImage(dset, DVPSoverlayActivation.DVPSO_copyOverlays, DVPSVOIActivation.DVPSV_preferVOILUT, true, true, true, DVPSGraphicLayering.DVPSG_twoLayers, null, null, null);
        }

        /// <exclude />
        public OFCondition addImageReferenceAttached() {
            // Passes null for all three arguments of the fuller overload.
            return addImageReferenceAttached(null, null, null);
        }

        /// <exclude />
        public bool haveActiveVOIWindow() {
            return DVPresentationState__haveActiveVOIWindow(_dcmtk.obj());
        }

        /// <exclude />
        public bool haveActiveVOILUT() {
            return DVPresentationState__haveActiveVOILUT(_dcmtk.obj());
        }

        /// <exclude />
        public string getCurrentVOIDescription() {
            // The native text is copied into a new managed string with ANSI decoding, so later
            // native changes do not alter it; a null native pointer gives null.
            return Marshal.PtrToStringAnsi((IntPtr)DVPresentationState__getCurrentVOIDescription(_dcmtk.obj()));
        }

        /// <exclude />
        public nuint getNumberOfVOILUTsInImage() {
            return (nuint)DVPresentationState__getNumberOfVOILUTsInImage(_dcmtk.obj());
        }

        /// <exclude />
        public nuint getNumberOfVOIWindowsInImage() {
            return (nuint)DVPresentationState__getNumberOfVOIWindowsInImage(_dcmtk.obj());
        }

        /// <exclude />
        public string getDescriptionOfVOILUTsInImage(nuint idx) {
            // idx is handed to native code unchanged, with no managed range check, and the
            // description is copied the same way as in getCurrentVOIDescription.
            return Marshal.PtrToStringAnsi((IntPtr)DVPresentationState__getDescriptionOfVOILUTsInImage(_dcmtk.obj(), (nuint)idx));
        }

        /// <exclude />
        public string getDescriptionOfVOIWindowsInImage(nuint idx) {
            return Marshal.PtrToStringAnsi((IntPtr)DVPresentationState__getDescriptionOfVOIWindowsInImage(_dcmtk.obj(), (nuint)idx));
        }

        /// <exclude />
        public nuint getNumberOfTextObjects(nuint layer) {
            return (nuint)DVPresentationState__getNumberOfTextObjects(_dcmtk.obj(), (nuint)layer);
        }

        /// <exclude />
        public DVPSTextObject getTextObject(nuint layer, nuint idx) {
            global::DVPSTextObject* __ret = DVPresentationState__getTextObject(_dcmtk.obj(), (nuint)layer, (nuint)idx);
            // A null native pointer becomes null rather than a wrapper around an invalid address,
            // so callers must check the result before use.
            return __ret==null ? null : new DVPSTextObject(__ret, false);
        }

        /// <exclude />
        public DVPSTextObject addTextObject(nuint layer) {
            // Defaults applicability to DVPSB_allImages; the short overloads of moveTextObject,
            // addGraphicObject and moveGraphicObject use the same default.
            return addTextObject(layer, DVPSObjectApplicability.DVPSB_allImages);
        }

        /// <exclude />
        public DVPSTextObject addTextObject(nuint layer, DVPSObjectApplicability applicability) {
            // The managed applicability enum is cast to its native counterpart, so both enums must
            // keep matching underlying values.
            global::DVPSTextObject* __ret = DVPresentationState__addTextObject(_dcmtk.obj(), (nuint)layer, (global::DVPSObjectApplicability)applicability);
            return __ret==null ? null : new DVPSTextObject(__ret, false);
        }

        /// <exclude />
        public OFCondition moveTextObject(nuint old_layer, nuint idx, nuint new_layer) {
            // Forwards to the four-argument overload, so text objects move with DVPSB_allImages
            // applicability unless the caller says otherwise.
            return moveTextObject(old_layer, idx, new_layer, DVPSObjectApplicability.DVPSB_allImages);
        }

        /// <exclude />
        public nuint getNumberOfGraphicObjects(nuint layer) {
            return (nuint)DVPresentationState__getNumberOfGraphicObjects(_dcmtk.obj(), (nuint)layer);
        }

        /// <exclude />
        public DVPSGraphicObject getGraphicObject(nuint layer, nuint idx) {
            global::DVPSGraphicObject* __ret = DVPresentationState__getGraphicObject(_dcmtk.obj(), (nuint)layer, (nuint)idx);
            return __ret==null ? null : new DVPSGraphicObject(__ret, false);
        }

        /// <exclude />
        public DVPSGraphicObject addGraphicObject(nuint layer) {
            return addGraphicObject(layer, DVPSObjectApplicability.DVPSB_allImages);
        }

        /// <exclude />
        public DVPSGraphicObject addGraphicObject(nuint layer, DVPSObjectApplicability applicability) {
            global::DVPSGraphicObject* __ret = DVPresentationState__addGraphicObject(_dcmtk.obj(), (nuint)layer, (global::DVPSObjectApplicability)applicability);
            return __ret==null ? null : new DVPSGraphicObject(__ret, false);
        }

        /// <exclude />
        public OFCondition moveGraphicObject(nuint old_layer, nuint idx, nuint new_layer) {
            return moveGraphicObject(old_layer, idx, new_layer, DVPSObjectApplicability.DVPSB_allImages);
        }

        /// <exclude />
        public DVPSCurve getCurve(nuint layer, nuint idx) {
            global::DVPSCurve* __ret = DVPresentationState__getCurve(_dcmtk.obj(), (nuint)layer, (nuint)idx);
            return __ret==null ? null : new DVPSCurve(__ret, false);
        }

        /// <exclude />
        public nuint getNumberOfCurvesInImage() {
            return (nuint)DVPresentationState__getNumberOfCurvesInImage(_dcmtk.obj());
        }

        /// <exclude />
        public DVPSCurve getCurveInImage(nuint idx) {
            // Unlike getCurve, this lookup takes no layer, only an index.
            global::DVPSCurve* __ret = DVPresentationState__getCurveInImage(_dcmtk.obj(), (nuint)idx);
            return __ret==null ? null : new DVPSCurve(__ret, false);
        }

        /// <exclude />
        public string getActiveOverlayLabel(nuint layer, nuint idx) {
            // Label text is copied into a managed string, or null if the native side returns a
            // null pointer.
            return Marshal.PtrToStringAnsi((IntPtr)DVPresentationState__getActiveOverlayLabel(_dcmtk.obj(), (nuint)layer, (nuint)idx));
        }

        /// <exclude />
        public string getActiveOverlayDescription(nuint layer, nuint idx) {
            return Marshal.PtrToStringAnsi((IntPtr)DVPresentationState__getActiveOverlayDescription(_dcmtk.obj(), (nuint)layer, (nuint)idx));
        }

        /// <exclude />
        public bool activeOverlayIsROI(nuint layer, nuint idx) {
            return DVPresentationState__activeOverlayIsROI(_dcmtk.obj(), (nuint)layer, (nuint)idx);
        }

        /// <exclude />
        public void detachImage() {
            DVPresentationState__detachImage(_dcmtk.obj());
        }

        /// <exclude />
        public bool isInverse() {
            return DVPresentationState__isInverse(_dcmtk.obj());
        }

        /// <exclude />
        public string getAttachedImageSOPClassUID() {
            return Marshal.PtrToStringAnsi((IntPtr)DVPresentationState__getAttachedImageSOPClassUID(_dcmtk.obj()));
        }

        /// <exclude />
        public string getAttachedImageSOPInstanceUID() {
            return Marshal.PtrToStringAnsi((IntPtr)DVPresentationState__getAttachedImageSOPInstanceUID(_dcmtk.obj()));
        }

        /// <exclude />
        public uint getPrintBitmapSize() {
            return DVPresentationState__getPrintBitmapSize(_dcmtk.obj());
        }

        /// <exclude />
        public double getPrintBitmapPixelAspectRatio() {
            return DVPresentationState__getPrintBitmapPixelAspectRatio(_dcmtk.obj());
        }

        /// <exclude />
        public void deletePreviewImage() {
            DVPresentationState__deletePreviewImage(_dcmtk.obj());
        }

        /// <exclude />
        public uint getPreviewImageSize() {
            return DVPresentationState__getPreviewImageSize(_dcmtk.obj());
        }

        /// <exclude />
        public uint getSelectedImageFrameNumber() {
            return DVPresentationState__getSelectedImageFrameNumber(_dcmtk.obj());
        }

        /// <exclude />
        public ushort convertPValueToDDL(ushort pvalue) {
            // Assumes an 8-bit output depth: convertPValueToDDL(p) makes the same native call as
            // convertPValueToDDL(p, 8).
            return DVPresentationState__convertPValueToDDL(_dcmtk.obj(), pvalue, 8);
        }

        /// <exclude />
        public ushort convertPValueToDDL(ushort pvalue, uint bits) {
            return DVPresentationState__convertPValueToDDL(_dcmtk.obj(), pvalue, bits);
        }

        /// <exclude />
        public string getCurrentImageModality() {
            return Marshal.PtrToStringAnsi((IntPtr)DVPresentationState__getCurrentImageModality(_dcmtk.obj()));
        }

        /// <exclude />
        public new ushort findOverlayGroup() {
            // Forwards 0 as currentGroup; because the method is declared new rather than override,
            // a call through a DcmPresentationState reference reaches the base member, not this
            // one.
            return DVPresentationState__findOverlayGroup(_dcmtk.obj(), 0);
        }

        /// <exclude />
        public new ushort findOverlayGroup(ushort currentGroup) {
            return DVPresentationState__findOverlayGroup(_dcmtk.obj(), currentGroup);
        }

        /// <exclude />
        public void renderPixelData() {
            // Defaults display to true; renderPixelData(false) must be called explicitly to get
            // the other behaviour.
            DVPresentationState__renderPixelData(_dcmtk.obj(), true);
        }

        /// <exclude />
        public void renderPixelData(bool display) {
            DVPresentationState__renderPixelData(_dcmtk.obj(), display);
        }

        /// <exclude />
        public DVPSDisplayedArea getDisplayedAreaSelection() {
            global::DVPSDisplayedArea* __ret = DVPresentationState__getDisplayedAreaSelection(_dcmtk.obj());
            // Wraps the returned native pointer, or returns null when the native side has none.
            return __ret==null ? null : new DVPSDisplayedArea(__ret, false);
        }

        /// <exclude />
        public DVPSSoftcopyVOI getCurrentSoftcopyVOI() {
            global::DVPSSoftcopyVOI* __ret = DVPresentationState__getCurrentSoftcopyVOI(_dcmtk.obj());
            // Same null handling as getDisplayedAreaSelection.
            return __ret==null ? null : new DVPSSoftcopyVOI(__ret, false);
        }

        /// <exclude />
        public void reserved() {
        }

        /// <exclude />
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing) {
            // Only the disposing path touches _dcmtk; the finalizer path calls base.Dispose(false)
            // alone and leaves the managed holder untouched.
            if (disposing) {
                try {
                } finally {
                    // The nested try/finally makes _dcmtk.Dispose run even if base.Dispose(true)
                    // throws, and always after the base cleanup.
                    try {
                        base.Dispose(true);
                    } finally {
                        _dcmtk.Dispose();
                    }
                }
                // Returns so base.Dispose(false) below is not called again after a full dispose.
                return;
            }

            base.Dispose(false);
        }
    }
}
