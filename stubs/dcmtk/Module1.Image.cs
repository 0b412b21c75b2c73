// Stand-in for the native DCMTK toolkit (see Module1.cs): a plain renderer in place of the toolkit's
// DicomImage. It reads uncompressed little endian images (MONOCHROME1, MONOCHROME2, RGB; 8 or 16 bits
// allocated; one or more frames) from a dataset read by the stand-in, and computes every output from
// those pixels and the VOI window or LUT, presentation LUT, polarity and overlays set on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

internal static unsafe partial class Module1
{
    private class Lut
    {
        public int First;        // first mapped input value
        public int Bits;         // bits of an entry
        public ushort[] Data;
        public string Explanation;

        public int Entry(double value) => Data[(int)Math.Max(0, Math.Min(Data.Length - 1, Math.Round(value) - First))];

        public double Map(double value) => Entry(value) / (double)((1 << Bits) - 1);
    }

    private class Overlay
    {
        public int Group, Rows, Columns, Left, Top;   // the plane's size; Left and Top: 0-based place of its corner in the image
        public bool[] Bits;                           // rows x columns of the plane
        public bool Visible;
        public EM_Overlay Mode;
        public double Fore = 1.0;
        public string Label, Description;
    }

    private class ImageState
    {
        public int Rows, Columns, Samples, BitsStored, FirstFrame, FrameCount, TotalFrames;
        public EP_Interpretation Interpretation;
        public List<double[]> Frames = new List<double[]>();   // modality values; color: samples interleaved
        public double MinValue, MaxValue, Ratio = 1.0;
        public byte[] PixelData;
        public int BitsAllocated, PixelRepresentation, PlanarConfiguration;
        public double Slope = 1, Intercept;
        public List<double[]> Windows = new List<double[]>();   // center, width
        public List<string> WindowExplanations = new List<string>();
        public List<Lut> DatasetVoiLuts = new List<Lut>();
        public string ModalityExplanation;
        public double[] Window;
        public Lut ModalityLut, VoiLut, PresentationLut, InversePresentationLut;
        public string VoiExplanation;
        public EF_VoiLutFunction VoiFunction;
        public ES_PresentationLut Shape;
        public EP_Polarity Polarity;
        public uint[] Hardcopy;
        public List<Overlay> Overlays = new List<Overlay>();
        public byte[] LastOutput;
        public int LastBits;
        public IntPtr OutputBuffer;                                         // what getOutputData() handed out last
        public Dictionary<string, IntPtr> Texts = new Dictionary<string, IntPtr>();   // strings handed out
    }

    private static readonly Dictionary<int, ImageState> Images = new Dictionary<int, ImageState>();
    private static int _nextImage;

    // The image handle is the 32-bit value at 16 of the DicomImage block
    private static ImageState ImageOf(DicomImage* image) => ImageOf((DiImage*)(uint)((int*)image)[4]);

    private static ImageState ImageOf(DiImage* handle)
    {
        lock (Sync)
            return Images.TryGetValue((int)(long)handle, out var state) ? state : null;
    }

    private static ElementState Find(ItemState item, int group, int element) =>
        item.Elements.Select(e => Get<DataObject>((void*)e)).OfType<ElementState>().FirstOrDefault(e => e.Group == group && e.Element == element);

    private static ItemState FindItem(ItemState item, int group, int element, int index) =>
        item.Elements.Select(e => Get<DataObject>((void*)e)).OfType<SequenceState>().Where(s => s.Group == group && s.Element == element)
            .SelectMany(s => s.Items).Skip(index).Select(i => Get<ItemState>((void*)i)).FirstOrDefault();

    private static int? UShort(ItemState item, int group, int element)
    {
        var e = Find(item, group, element);
        return e != null && e.Value.Length >= 2 ? BitConverter.ToUInt16(e.Value, 0) : (int?)null;
    }

    private static string Text(ItemState item, int group, int element)
    {
        var e = Find(item, group, element);
        return e == null ? null : Encoding.ASCII.GetString(e.Value).TrimEnd(' ', '\0');
    }

    private static double[] Numbers(ItemState item, int group, int element) =>
        (Text(item, group, element) ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => double.Parse(s.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();

    private static ushort[] Words(byte[] value) => Enumerable.Range(0, value.Length / 2).Select(i => BitConverter.ToUInt16(value, i * 2)).ToArray();

    // A LUT from its descriptor (entries, first mapped value, bits) and data
    private static Lut MakeLut(ushort[] descriptor, ushort[] data, string explanation, EL_BitsPerTableEntry mode)
    {
        if (descriptor.Length < 3 || data.Length == 0)
            return null;
        int bits = descriptor[2];
        if (mode == EL_BitsPerTableEntry.ELM_IgnoreValue || bits < 1 || bits > 16 || mode == EL_BitsPerTableEntry.ELM_CheckValue && data.Max() >= 1 << bits)
            for (bits = 1; bits < 16 && data.Max() >= 1 << bits; bits++) { }
        return new Lut { First = descriptor[1], Bits = bits, Data = data, Explanation = explanation };
    }

    private static Lut LutOf(ItemState item, string explanation) =>
        item == null ? null : MakeLut(Words(Find(item, 0x0028, 0x3002)?.Value ?? new byte[0]), Words(Find(item, 0x0028, 0x3006)?.Value ?? new byte[0]),
            explanation ?? Text(item, 0x0028, 0x3003), EL_BitsPerTableEntry.ELM_UseValue);

    /// <summary>
    /// xfer and flags are not read here. Any pixel data is taken as uncompressed little endian, and
    /// none of the CIF_ option flags that DCMTK honours when it creates an image have any effect.
    /// </summary>
    internal static DicomImage* CreateDicomImageFromObject(DicomImage* image, DcmObject* obj, E_TransferSyntax xfer, uint flags, uint fstart, uint fcount)
    {
        var item = Get<ItemState>(obj);
        var photometric = item == null ? null : Text(item, 0x0028, 0x0004);
        ((int*)image)[2] = (int)(photometric == null ? EP_Interpretation.EPI_Missing
            : photometric == "MONOCHROME1" ? EP_Interpretation.EPI_Monochrome1
            : photometric == "MONOCHROME2" ? EP_Interpretation.EPI_Monochrome2
            : photometric == "RGB" ? EP_Interpretation.EPI_RGB : EP_Interpretation.EPI_Unknown);
        var state = item == null ? null : LoadImage(item, (EP_Interpretation)((int*)image)[2], (int)fstart, (int)fcount);
        if (state != null)
            lock (Sync)
            {
                Images[++_nextImage] = state;
                ((int*)image)[4] = _nextImage;
            }
        return image;
    }

    private static ImageState LoadImage(ItemState item, EP_Interpretation interpretation, int fstart, int fcount)
    {
        int? rows = UShort(item, 0x0028, 0x0010), columns = UShort(item, 0x0028, 0x0011), allocated = UShort(item, 0x0028, 0x0100);
        var pixels = Find(item, 0x7FE0, 0x0010);
        int samples = UShort(item, 0x0028, 0x0002) ?? 1;
        if (rows == null || columns == null || allocated == null || pixels == null || interpretation == EP_Interpretation.EPI_Missing
            || interpretation == EP_Interpretation.EPI_Unknown || allocated != 8 && allocated != 16 || samples != (interpretation == EP_Interpretation.EPI_RGB ? 3 : 1))
            return null;
        var frames = Numbers(item, 0x0028, 0x0008);
        var modalityLut = LutOf(FindItem(item, 0x0028, 0x3000, 0), null);
        var state = new ImageState
        {
            Rows = rows.Value, Columns = columns.Value, Samples = samples, Interpretation = interpretation,
            BitsAllocated = allocated.Value, BitsStored = UShort(item, 0x0028, 0x0101) ?? allocated.Value,
            PixelRepresentation = UShort(item, 0x0028, 0x0103) ?? 0, PlanarConfiguration = UShort(item, 0x0028, 0x0006) ?? 0,
            TotalFrames = frames.Length > 0 ? (int)frames[0] : 1, PixelData = pixels.Value,
            ModalityLut = modalityLut, ModalityExplanation = modalityLut?.Explanation
        };
        var slope = Numbers(item, 0x0028, 0x1053);
        var intercept = Numbers(item, 0x0028, 0x1052);
        if (slope.Length > 0) state.Slope = slope[0];
        if (intercept.Length > 0) state.Intercept = intercept[0];
        var centers = Numbers(item, 0x0028, 0x1050);
        var widths = Numbers(item, 0x0028, 0x1051);
        var explanations = (Text(item, 0x0028, 0x1055) ?? "").Split('\\');
        for (int i = 0; i < Math.Min(centers.Length, widths.Length); i++)
        {
            state.Windows.Add(new[] { centers[i], widths[i] });
            state.WindowExplanations.Add(i < explanations.Length && explanations[i].Length > 0 ? explanations[i] : null);
        }
        for (int i = 0; FindItem(item, 0x0028, 0x3010, i) != null; i++)
            state.DatasetVoiLuts.Add(LutOf(FindItem(item, 0x0028, 0x3010, i), null));
        var spacing = Numbers(item, 0x0028, 0x0030);
        var aspect = Numbers(item, 0x0028, 0x0034);
        if (spacing.Length == 2 && spacing[0] > 0)
            state.Ratio = spacing[1] / spacing[0];
        else if (aspect.Length == 2 && aspect[0] > 0)
            state.Ratio = aspect[1] / aspect[0];
        double range = Math.Pow(2, state.BitsStored);
        double low = state.PixelRepresentation == 1 ? -range / 2 : 0, high = low + range - 1;
        // A modality LUT takes the place of the rescale: its entries are the values
        state.MinValue = modalityLut != null ? 0 : Math.Min(low * state.Slope, high * state.Slope) + state.Intercept;
        state.MaxValue = modalityLut != null ? (1 << modalityLut.Bits) - 1 : Math.Max(low * state.Slope, high * state.Slope) + state.Intercept;
        for (int group = 0x6000; group <= 0x601E; group += 2)
        {
            int? overlayRows = UShort(item, group, 0x0010), overlayColumns = UShort(item, group, 0x0011);
            var data = Find(item, group, 0x3000);
            if (overlayRows == null || overlayColumns == null || data == null)
                continue;
            // Overlay Origin (SS): row and column of the plane's first pixel, counted from 1
            var origin = Find(item, group, 0x0050)?.Value;
            bool placed = origin != null && origin.Length >= 4;
            var overlay = new Overlay
            {
                Group = group, Rows = overlayRows.Value, Columns = overlayColumns.Value, Mode = EM_Overlay.EMO_Replace,
                Top = placed ? BitConverter.ToInt16(origin, 0) - 1 : 0, Left = placed ? BitConverter.ToInt16(origin, 2) - 1 : 0,
                Bits = new bool[overlayRows.Value * overlayColumns.Value], Label = Text(item, group, 0x1500), Description = Text(item, group, 0x0022)
            };
            for (int bit = 0; bit < overlay.Bits.Length && bit / 8 < data.Value.Length; bit++)
                overlay.Bits[bit] = (data.Value[bit / 8] >> (bit % 8) & 1) != 0;
            state.Overlays.Add(overlay);
        }
        return LoadFrames(state, fstart, fcount) ? state : null;
    }

    // The modality values of the frames fstart to fstart + fcount - 1 (fcount 0: all the rest)
    private static bool LoadFrames(ImageState state, int fstart, int fcount)
    {
        int count = fcount == 0 ? state.TotalFrames - fstart : Math.Min(fcount, state.TotalFrames - fstart);
        int perFrame = state.Rows * state.Columns * state.Samples, bytes = state.BitsAllocated / 8;
        if (count <= 0 || state.PixelData.Length < (fstart + count) * perFrame * bytes)
            return false;
        state.FirstFrame = fstart;
        state.FrameCount = count;
        state.Frames.Clear();
        int mask = (1 << state.BitsStored) - 1;
        for (int f = fstart; f < fstart + count; f++)
        {
            var values = new double[perFrame];
            for (int i = 0; i < perFrame; i++)
            {
                // Color data of planar configuration 1 is stored plane by plane
                int source = state.PlanarConfiguration == 1 && state.Samples == 3 ? (i % 3) * state.Rows * state.Columns + i / 3 : i;
                int offset = (f * perFrame + source) * bytes;
                int raw = (bytes == 1 ? state.PixelData[offset] : BitConverter.ToUInt16(state.PixelData, offset)) & mask;
                if (state.PixelRepresentation == 1 && (raw & (1 << (state.BitsStored - 1))) != 0)
                    raw -= 1 << state.BitsStored;
                values[i] = state.ModalityLut != null ? state.ModalityLut.Entry(raw) : raw * state.Slope + state.Intercept;
            }
            state.Frames.Add(values);
        }
        return true;
    }

    internal static void DeleteDicomImage(DicomImage* image)
    {
        lock (Sync)
            Images.Remove(((int*)image)[4]);
        ((int*)image)[4] = 0;
    }

    internal static int ProcessNextFrames(DicomImage* image, uint fcount)
    {
        var state = ImageOf(image);
        return state != null && LoadFrames(state, state.FirstFrame + state.FrameCount, fcount == 0 ? state.FrameCount : (int)fcount) ? 1 : 0;
    }

    // The bits of the values after the modality transform
    private static int Depth(ImageState state)
    {
        int depth = 1;
        while ((1 << depth) < state.MaxValue - state.MinValue + 1)
            depth++;
        return depth;
    }

    // bits 0 means the full depth of the image
    private static int OutputBits(ImageState state, int bits) => bits == 0 ? Depth(state) : bits;

    internal static int GetDepth(DicomImage* image) => ImageOf(image) is ImageState state ? Depth(state) : 0;

    internal static double GetWidthHeightRatio(DicomImage* image) => ImageOf(image)?.Ratio ?? 0;

    internal static double GetHeightWidthRatio(DicomImage* image) => ImageOf(image) is ImageState state && state.Ratio != 0 ? 1 / state.Ratio : 0;

    internal static int SetWidthHeightRatio(DiImage* handle, double ratio) => SetRatio(ImageOf(handle), ratio);

    internal static int SetHeightWidthRatio(DiImage* handle, double ratio) => SetRatio(ImageOf(handle), ratio > 0 ? 1 / ratio : 0);

    private static int SetRatio(ImageState state, double ratio)
    {
        if (state == null || ratio <= 0)
            return 0;
        state.Ratio = ratio;
        return 1;
    }

    internal static int SetImagePolarity(DiImage* handle, EP_Polarity polarity)
    {
        var state = ImageOf(handle);
        if (state == null)
            return 0;
        int result = state.Polarity == polarity ? 2 : 1;
        state.Polarity = polarity;
        return result;
    }

    private static bool Monochrome(ImageState state) => state != null && state.Samples == 1;

    /// <summary>
    /// The stub has no display function at all, so this always reports that there was none to turn
    /// off, and no output ever passes through one. DCMTK, by contrast, can apply a GSDF or CIELAB
    /// display function set on the image.
    /// </summary>
    internal static int SetNoDisplayFunction(DicomImage* image) => ImageOf(image) != null ? 2 : 0;

    /// <summary>
    /// Nothing is deleted, since the stub keeps no display LUTs, so any image gives 1. DCMTK frees
    /// the display LUT it stored for the given bits.
    /// </summary>
    internal static int DeleteDisplayLut(DicomImage* image, int bits) => ImageOf(image) != null ? 1 : 0;

    internal static int SetNoVoiTransformation(DicomImage* image)
    {
        var state = ImageOf(image);
        if (!Monochrome(state))
            return 0;
        int result = state.Window != null || state.VoiLut != null ? 1 : 2;
        state.Window = null;
        state.VoiLut = null;
        state.VoiExplanation = null;
        return result;
    }

    private static int SetWindow(ImageState state, double center, double width, string explanation)
    {
        if (!Monochrome(state) || width < 1)
            return 0;
        state.Window = new[] { center, width };
        state.VoiLut = null;
        state.VoiExplanation = explanation;
        return 1;
    }

    internal static int SetWindow(DicomImage* image, double center, double width) => SetWindow(ImageOf(image), center, width, null);

    internal static int SetWindow(DicomImage* image, uint window)
    {
        var state = ImageOf(image);
        return state != null && window < state.Windows.Count ? SetWindow(state, state.Windows[(int)window][0], state.Windows[(int)window][1], state.WindowExplanations[(int)window]) : 0;
    }

    internal static uint GetWindowCount(DicomImage* image) => (uint)(ImageOf(image)?.Windows.Count ?? 0);

    // A window from the lowest to the highest of the values: idx 1 leaves out the extreme values
    private static int WindowFromValues(ImageState state, IEnumerable<double> values, string explanation)
    {
        var list = values.ToList();
        if (list.Count == 0)
            return 0;
        double min = list.Min(), max = list.Max();
        return SetWindow(state, (min + max + 1) / 2, max - min + 1, explanation);
    }

    internal static int SetMinMaxWindow(DicomImage* image, int idx)
    {
        var state = ImageOf(image);
        if (!Monochrome(state))
            return 0;
        var values = state.Frames.SelectMany(f => f);
        if (idx == 1)
        {
            double min = values.Min(), max = values.Max();
            values = values.Where(v => v != min && v != max).DefaultIfEmpty(min);
        }
        return WindowFromValues(state, values, "Min-Max Window");
    }

    // The values of all frames left after thresh of them is cut from each end of the histogram
    internal static int SetHistogramWindow(DicomImage* image, double thresh)
    {
        var state = ImageOf(image);
        if (!Monochrome(state) || thresh < 0 || thresh >= 0.5)
            return 0;
        var sorted = state.Frames.SelectMany(f => f).OrderBy(v => v).ToList();
        int cut = (int)(sorted.Count * thresh);
        return WindowFromValues(state, sorted.Skip(cut).Take(sorted.Count - 2 * cut), "Histogram Window");
    }

    internal static int SetRoiWindow(DicomImage* image, uint left, uint top, uint width, uint height, uint frame)
    {
        var state = ImageOf(image);
        if (!Monochrome(state) || frame >= state.FrameCount)
            return 0;
        var values = new List<double>();
        for (uint r = top; r < Math.Min(top + height, (uint)state.Rows); r++)
            for (uint c = left; c < Math.Min(left + width, (uint)state.Columns); c++)
                values.Add(state.Frames[(int)frame][r * state.Columns + c]);
        return WindowFromValues(state, values, "ROI Window");
    }

    internal static int SetVoiLutFunction(DicomImage* image, EF_VoiLutFunction function)
    {
        var state = ImageOf(image);
        if (!Monochrome(state))
            return 0;
        state.VoiFunction = function;
        return 1;
    }

    internal static EF_VoiLutFunction GetVoiLutFunction(DicomImage* image) => ImageOf(image)?.VoiFunction ?? EF_VoiLutFunction.EFV_Default;

    private static int SetVoiLut(ImageState state, Lut lut)
    {
        if (!Monochrome(state) || lut == null)
            return 0;
        state.VoiLut = lut;
        state.Window = null;
        state.VoiExplanation = lut.Explanation;
        return 1;
    }

    /// <summary>
    /// descripMode is not read here. The dataset's VOI LUTs were built at load time with the
    /// descriptor's bits value taken as it stands, whereas DCMTK interprets the bits-per-entry
    /// value as descripMode says.
    /// </summary>
    internal static int SetVoiLut(DicomImage* image, uint table, EL_BitsPerTableEntry descripMode)
    {
        var state = ImageOf(image);
        return state != null && table < state.DatasetVoiLuts.Count ? SetVoiLut(state, state.DatasetVoiLuts[(int)table]) : 0;
    }

    private static Lut LutOf(DcmUnsignedShort* data, DcmUnsignedShort* descriptor, DcmLongString* explanation, EL_BitsPerTableEntry mode)
    {
        var values = Get<ElementState>(data);
        var descriptorValues = Get<ElementState>(descriptor);
        var text = explanation == null ? null : Get<ElementState>(explanation);
        return values == null || descriptorValues == null ? null
            : MakeLut(Words(descriptorValues.Value), Words(values.Value), text == null ? null : Encoding.ASCII.GetString(text.Value).TrimEnd(' ', '\0'), mode);
    }

    internal static int SetVoiLut(DicomImage* image, DcmUnsignedShort* data, DcmUnsignedShort* descriptor, DcmLongString* explanation, EL_BitsPerTableEntry descripMode) =>
        SetVoiLut(ImageOf(image), LutOf(data, descriptor, explanation, descripMode));

    internal static uint GetVoiLutCount(DicomImage* image) => (uint)(ImageOf(image)?.DatasetVoiLuts.Count ?? 0);

    // Strings handed to the wrapper stay with the image block until it is freed
    private static sbyte* NativeText(DicomImage* image, string text)
    {
        var state = ImageOf(image);
        if (state == null || text == null)
            return null;
        if (!state.Texts.TryGetValue(text, out var copy))
        {
            state.Texts[text] = copy = Marshal.StringToHGlobalAnsi(text);
            Own(image, copy);
        }
        return (sbyte*)copy;
    }

    internal static sbyte* GetVoiTransformationExplanation(DicomImage* image) => NativeText(image, ImageOf(image)?.VoiExplanation);

    internal static sbyte* GetModalityLutExplanation(DicomImage* image) => NativeText(image, ImageOf(image)?.ModalityExplanation);

    /// <summary>
    /// The four values are only kept: no output in this stub reads them. DCMTK uses the hardcopy
    /// parameters when it converts to optical density for print, as for the LIN OD presentation
    /// shape.
    /// </summary>
    internal static int SetHardcopyParameters(DicomImage* image, uint min, uint max, uint reflect, uint illumin)
    {
        var state = ImageOf(image);
        if (state == null || min >= max)
            return 0;
        state.Hardcopy = new[] { min, max, reflect, illumin };
        return 1;
    }

    internal static ES_PresentationLut GetPresentationLutShape(DicomImage* image) => ImageOf(image)?.Shape ?? ES_PresentationLut.ESP_Default;

    /// <summary>
    /// Any shape other than INVERSE renders like IDENTITY here (see Render). DCMTK maps the LIN OD
    /// shape through optical density using the hardcopy parameters.
    /// </summary>
    internal static int SetPresentationLutShape(DicomImage* image, ES_PresentationLut shape)
    {
        var state = ImageOf(image);
        if (!Monochrome(state))
            return 0;
        state.Shape = shape;
        state.PresentationLut = null;
        return 1;
    }

    internal static int SetPresentationLut(DicomImage* image, DcmUnsignedShort* data, DcmUnsignedShort* descriptor, DcmLongString* explanation, EL_BitsPerTableEntry descripMode)
    {
        var state = ImageOf(image);
        var lut = LutOf(data, descriptor, explanation, descripMode);
        if (!Monochrome(state) || lut == null)
            return 0;
        state.PresentationLut = lut;
        state.Shape = ES_PresentationLut.ESP_Default;
        return 1;
    }

    internal static sbyte* GetPresentationLutExplanation(DicomImage* image) => NativeText(image, ImageOf(image)?.PresentationLut?.Explanation);

    internal static int SetInversePresentationLut(DicomImage* image, DcmUnsignedShort* data, DcmUnsignedShort* descriptor, EL_BitsPerTableEntry descripMode)
    {
        var state = ImageOf(image);
        var lut = LutOf(data, descriptor, null, descripMode);
        if (!Monochrome(state) || lut == null)
            return 0;
        state.InversePresentationLut = lut;
        return 1;
    }

    // Overlays: the planes of the dataset (idx 0), each by its index or its group number (0x6000 to
    // 0x601E); there are no additional ones (idx 1), since the wrapper has no addOverlay
    private static Overlay OverlayOf(DicomImage* image, uint plane, uint idx)
    {
        var state = ImageOf(image);
        if (state == null || idx != 0)
            return null;
        return plane >= 0x6000 ? state.Overlays.Find(o => o.Group == plane) : plane < state.Overlays.Count ? state.Overlays[(int)plane] : null;
    }

    // Only additional planes are removed, and there are none: the dataset's planes stay
    internal static int RemoveOverlay(DicomImage* image, uint group) => 0;

    // 2: no additional planes to remove
    internal static int RemoveAllOverlays(DicomImage* image) => ImageOf(image) != null ? 2 : 0;

    internal static int IsOverlayVisible(DicomImage* image, uint plane, uint idx) => OverlayOf(image, plane, idx)?.Visible == true ? 1 : 0;

    private static int SetVisible(Overlay overlay, bool visible)
    {
        if (overlay == null)
            return 0;
        int result = overlay.Visible == visible ? 2 : 1;
        overlay.Visible = visible;
        return result;
    }

    internal static int ShowOverlay(DicomImage* image, uint plane, uint idx) => SetVisible(OverlayOf(image, plane, idx), true);

    internal static int HideOverlay(DicomImage* image, uint plane, uint idx) => SetVisible(OverlayOf(image, plane, idx), false);

    /// <summary>
    /// thresh is not read. Render knows only the complement and inverted-bitmap modes and draws
    /// every other mode as a plain replace with fore. DCMTK uses thresh for its threshold-replace
    /// mode and draws the region-of-interest, bitmap-shutter and graphic modes in their own ways.
    /// </summary>
    internal static int ShowAllOverlays(DicomImage* image, EM_Overlay mode, double fore, double thresh, uint idx)
    {
        var state = ImageOf(image);
        if (state == null || idx != 0)
            return 0;
        foreach (var overlay in state.Overlays)
        {
            overlay.Mode = mode == EM_Overlay.EMO_Default ? EM_Overlay.EMO_Replace : mode;
            overlay.Fore = fore;
        }
        return ShowAllOverlays(image, idx);
    }

    internal static int ShowAllOverlays(DicomImage* image, uint idx) => SetAllVisible(ImageOf(image), idx, true);

    internal static int HideAllOverlays(DicomImage* image, uint idx) => SetAllVisible(ImageOf(image), idx, false);

    private static int SetAllVisible(ImageState state, uint idx, bool visible)
    {
        if (state == null || idx != 0)
            return 0;
        state.Overlays.ForEach(o => o.Visible = visible);
        return state.Overlays.Count > 0 ? 1 : 2;
    }

    // Moves the plane so that its top left corner lies at (left, top), counted from 0
    internal static int PlaceOverlay(DicomImage* image, uint plane, int left, int top, uint idx)
    {
        var overlay = OverlayOf(image, plane, idx);
        if (overlay == null)
            return 0;
        overlay.Left = left;
        overlay.Top = top;
        return 1;
    }

    internal static uint GetOverlayCount(DicomImage* image, uint idx) => idx == 0 ? (uint)(ImageOf(image)?.Overlays.Count ?? 0) : 0u;

    internal static uint GetOverlayGroupNumber(DicomImage* image, uint plane, uint idx) => (uint)(OverlayOf(image, plane, idx)?.Group ?? 0);

    internal static sbyte* GetOverlayLabel(DicomImage* image, uint plane, uint idx) => NativeText(image, OverlayOf(image, plane, idx)?.Label);

    internal static sbyte* GetOverlayDescription(DicomImage* image, uint plane, uint idx) => NativeText(image, OverlayOf(image, plane, idx)?.Description);

    internal static EM_Overlay GetOverlayMode(DicomImage* image, uint plane, uint idx) => OverlayOf(image, plane, idx)?.Mode ?? EM_Overlay.EMO_Default;

    // The toolkit frees here the buffer that getOverlayData handed out; the wrapper has no
    // getOverlayData, so there is none, and the planes stay as they are
    internal static void DeleteOverlayData(DicomImage* image)
    {
    }

    // Flip and rotate move the pixels of every frame and every overlay plane; to(r, c) is the new
    // place of the pixel at row r, column c
    private static void Move(ImageState state, int newRows, int newColumns, Func<int, int, (int Row, int Column)> to)
    {
        for (int f = 0; f < state.Frames.Count; f++)
        {
            var moved = new double[state.Frames[f].Length];
            for (int i = 0; i < state.Rows * state.Columns; i++)
            {
                var place = to(i / state.Columns, i % state.Columns);
                for (int s = 0; s < state.Samples; s++)
                    moved[(place.Row * newColumns + place.Column) * state.Samples + s] = state.Frames[f][i * state.Samples + s];
            }
            state.Frames[f] = moved;
        }
        // A plane turns with the image, wherever it lies; its corner is the new top left of its two far corners
        foreach (var overlay in state.Overlays)
        {
            var first = to(overlay.Top, overlay.Left);
            var last = to(overlay.Top + overlay.Rows - 1, overlay.Left + overlay.Columns - 1);
            int top = Math.Min(first.Row, last.Row), left = Math.Min(first.Column, last.Column), columns = Math.Abs(last.Column - first.Column) + 1;
            var moved = new bool[overlay.Bits.Length];
            for (int i = 0; i < overlay.Bits.Length; i++)
            {
                var place = to(overlay.Top + i / overlay.Columns, overlay.Left + i % overlay.Columns);
                moved[(place.Row - top) * columns + place.Column - left] = overlay.Bits[i];
            }
            overlay.Bits = moved;
            overlay.Rows = moved.Length / columns;
            overlay.Columns = columns;
            overlay.Top = top;
            overlay.Left = left;
        }
        state.Rows = newRows;
        state.Columns = newColumns;
    }

    internal static int FlipImage(DicomImage* image, int horz, int vert)
    {
        var state = ImageOf(image);
        if (state == null)
            return 0;
        int rows = state.Rows, columns = state.Columns;
        Move(state, rows, columns, (r, c) => (vert != 0 ? rows - 1 - r : r, horz != 0 ? columns - 1 - c : c));
        return 1;
    }

    internal static int RotateImage(DicomImage* image, int degree)
    {
        var state = ImageOf(image);
        int turns = ((degree % 360) + 360) % 360 / 90;
        if (state == null || degree % 90 != 0)
            return 0;
        for (int t = 0; t < turns; t++)
        {
            int rows = state.Rows, columns = state.Columns;
            // Clockwise: the old row r, column c becomes the new row c, column (rows - 1 - r)
            Move(state, columns, rows, (r, c) => (c, rows - 1 - r));
            state.Ratio = 1 / state.Ratio;
        }
        return 1;
    }

    // One frame's output values, 0 to 2^bits - 1, pixel by pixel (color: samples interleaved)
    private static int[] Render(ImageState state, int bits, uint frame)
    {
        if (state == null || frame >= state.FrameCount)
            return null;
        bits = OutputBits(state, bits);
        // Output is capped at 16 bits here, so every rendering call fails above that. DCMTK
        // renders monochrome output of up to 32 bits per sample.
        if (bits < 1 || bits > 16)
            return null;
        int maxOut = (1 << bits) - 1;
        var values = state.Frames[(int)frame];
        var output = new int[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            double x;
            if (state.Samples == 3)
                x = (values[i] - state.MinValue) / (state.MaxValue - state.MinValue);
            else
            {
                x = state.VoiLut != null ? state.VoiLut.Map(values[i]) : Voi(state, values[i]);
                // MONOCHROME1 implies the shape INVERSE: either inverts once
                bool inverse = state.Interpretation == EP_Interpretation.EPI_Monochrome1;
                if (state.PresentationLut != null)
                    x = state.PresentationLut.Map((inverse ? 1 - x : x) * (state.PresentationLut.Data.Length - 1) + state.PresentationLut.First);
                else if (inverse || state.Shape == ES_PresentationLut.ESP_Inverse)
                    x = 1 - x;
                if (state.Polarity == EP_Polarity.EPP_Reverse)
                    x = 1 - x;
            }
            output[i] = (int)Math.Floor(Math.Max(0, Math.Min(1, x)) * maxOut + 0.5);
        }
        foreach (var overlay in state.Overlays.Where(o => o.Visible))
            for (int i = 0; i < overlay.Bits.Length; i++)
            {
                int r = overlay.Top + i / overlay.Columns, c = overlay.Left + i % overlay.Columns, p = r * state.Columns + c;
                bool set = (overlay.Mode == EM_Overlay.EMO_InvertBitmap ? !overlay.Bits[i] : overlay.Bits[i]) && r >= 0 && r < state.Rows && c >= 0 && c < state.Columns;
                for (int s = 0; set && s < state.Samples; s++)
                    output[p * state.Samples + s] = overlay.Mode == EM_Overlay.EMO_Complement ? maxOut - output[p * state.Samples + s] : (int)(overlay.Fore * maxOut + 0.5);
            }
        return output;
    }

    // The VOI window (linear or sigmoid), or the whole range of the values where none is set
    private static double Voi(ImageState state, double value)
    {
        if (state.Window == null)
            return (value - state.MinValue) / (state.MaxValue - state.MinValue);
        double center = state.Window[0], width = state.Window[1];
        if (state.VoiFunction == EF_VoiLutFunction.EFV_Sigmoid)
            return 1 / (1 + Math.Exp(-4 * (value - center) / width));
        if (value <= center - 0.5 - (width - 1) / 2)
            return 0;
        if (value > center - 0.5 + (width - 1) / 2)
            return 1;
        return width <= 1 ? 1 : (value - (center - 0.5)) / (width - 1) + 0.5;
    }

    private static int BytesPerSample(int bits) => bits <= 8 ? 1 : bits <= 16 ? 2 : 4;

    internal static uint GetOutputDataSize(DicomImage* image, int bits)
    {
        var state = ImageOf(image);
        return state == null ? 0u : (uint)(state.Rows * state.Columns * state.Samples * BytesPerSample(OutputBits(state, bits)));
    }

    // The output of one frame as the wrapper gets it: color planar (planar 1) or interleaved
    private static byte[] OutputBytes(ImageState state, int bits, uint frame, int planar)
    {
        var values = Render(state, bits, frame);
        if (values == null)
            return null;
        bits = OutputBits(state, bits);
        int bytes = BytesPerSample(bits), pixels = state.Rows * state.Columns;
        var output = new byte[values.Length * bytes];
        for (int i = 0; i < values.Length; i++)
        {
            int target = planar != 0 && state.Samples == 3 ? (i % 3) * pixels + i / 3 : i;
            for (int b = 0; b < bytes; b++)
                output[target * bytes + b] = (byte)(values[i] >> (8 * b));
        }
        state.LastOutput = output;
        state.LastBits = bits;
        return output;
    }

    // The buffer belongs to the image and is taken back at the next call
    internal static void* GetOutputData(DicomImage* image, int bits, uint frame, int planar)
    {
        var state = ImageOf(image);
        var output = OutputBytes(state, bits, frame, planar);
        if (output == null)
            return null;
        Disown(image, state.OutputBuffer);
        Free(state.OutputBuffer);
        state.OutputBuffer = Marshal.AllocHGlobal(output.Length);
        Marshal.Copy(output, 0, state.OutputBuffer, output.Length);
        Own(image, state.OutputBuffer);
        return (void*)state.OutputBuffer;
    }

    internal static int GetOutputData(DicomImage* image, void* buffer, uint size, int bits, uint frame, int planar)
    {
        var output = OutputBytes(ImageOf(image), bits, frame, planar);
        if (output == null || buffer == null || size < output.Length)
            return 0;
        Marshal.Copy(output, 0, (IntPtr)buffer, output.Length);
        return 1;
    }

    // 1 when the value is unused in the last output, 2 when it lies outside the output range, else 0
    internal static int IsOutputValueUnused(DicomImage* image, uint value)
    {
        var state = ImageOf(image);
        if (state?.LastOutput == null)
            return 0;
        if (value > (1u << state.LastBits) - 1)
            return 2;
        int bytes = BytesPerSample(state.LastBits);
        for (int i = 0; i < state.LastOutput.Length; i += bytes)
            if ((bytes == 1 ? state.LastOutput[i] : BitConverter.ToUInt16(state.LastOutput, i)) == value)
                return 0;
        return 1;
    }

    // The rows of a Windows DIB: 8-bit gray, 24-bit BGR or 32-bit BGR and an unused byte, each
    // padded to 4 bytes where asked; the top row first, the bottom row first when upsideDown is set
    private static byte[] Dib(ImageState state, uint frame, int bits, int upsideDown, int padding)
    {
        if (state == null || bits != 8 && bits != 24 && bits != 32)
            return null;
        var values = Render(state, 8, frame);
        if (values == null)
            return null;
        int bytes = bits / 8, stride = state.Columns * bytes;
        if (padding != 0)
            stride = (stride + 3) / 4 * 4;
        var dib = new byte[stride * state.Rows];
        for (int r = 0; r < state.Rows; r++)
            for (int c = 0; c < state.Columns; c++)
            {
                int target = (upsideDown != 0 ? state.Rows - 1 - r : r) * stride + c * bytes, source = (r * state.Columns + c) * state.Samples;
                for (int b = 0; b < Math.Min(bytes, 3); b++)
                    dib[target + b] = (byte)(state.Samples == 3 ? values[source + (bytes > 1 ? 2 - b : 0)] : values[source]);
            }
        return dib;
    }

    internal static uint CreateWindowsDIB(DicomImage* image, void* data, uint size, uint frame, int bits, int upsideDown, int padding)
    {
        var dib = Dib(ImageOf(image), frame, bits, upsideDown, padding);
        if (dib == null || data == null || size < dib.Length)
            return 0;
        Marshal.Copy(dib, 0, (IntPtr)data, dib.Length);
        return (uint)dib.Length;
    }

    // format 0: plain PGM/PPM, 1: binary PGM/PPM (8 bits at most), 2: BMP; %d in the name is the frame
    internal static int WriteImageFile(DicomImage* image, sbyte* fileName, int bits, uint frame, int format)
    {
        var state = ImageOf(image);
        if (state == null || format == 1 && OutputBits(state, bits) > 8)
            return 0;
        bool color = state.Samples == 3;
        var name = Bytestring(fileName).Replace("%d", frame.ToString());
        try
        {
            if (format == 2)
            {
                int dibBits = bits == 0 ? (color ? 24 : 8) : bits;
                // A BMP file holds its bottom row first
                var dib = Dib(state, frame, dibBits, 1, 1);
                if (dib == null)
                    return 0;
                int palette = dibBits == 8 ? 1024 : 0, offset = 54 + palette;
                using (var writer = new BinaryWriter(File.Create(name)))
                {
                    writer.Write((byte)'B'); writer.Write((byte)'M'); writer.Write(offset + dib.Length); writer.Write(0); writer.Write(offset);
                    writer.Write(40); writer.Write(state.Columns); writer.Write(state.Rows); writer.Write((short)1); writer.Write((short)dibBits);
                    writer.Write(0); writer.Write(dib.Length); writer.Write(0); writer.Write(0); writer.Write(palette / 4); writer.Write(0);
                    for (int i = 0; i < palette / 4; i++)
                        writer.Write(new[] { (byte)i, (byte)i, (byte)i, (byte)0 });
                    writer.Write(dib);
                }
                return 1;
            }
            var values = Render(state, bits, frame);
            if (values == null)
                return 0;
            int maxOut = (1 << OutputBits(state, bits)) - 1;
            var header = $"{(color ? (format == 0 ? "P3" : "P6") : (format == 0 ? "P2" : "P5"))}\n{state.Columns} {state.Rows}\n{maxOut}\n";
            using (var stream = File.Create(name))
            {
                var text = Encoding.ASCII.GetBytes(header);
                stream.Write(text, 0, text.Length);
                if (format == 0)
                {
                    int perLine = state.Columns * state.Samples;
                    var lines = Enumerable.Range(0, state.Rows).Select(r => string.Join(" ", values.Skip(r * perLine).Take(perLine)) + "\n");
                    text = Encoding.ASCII.GetBytes(string.Concat(lines));
                }
                else
                    text = values.SelectMany(v => maxOut > 255 ? new[] { (byte)(v >> 8), (byte)v } : new[] { (byte)v }).ToArray();
                stream.Write(text, 0, text.Length);
            }
            return 1;
        }
        catch (IOException)
        {
            return 0;
        }
    }

    // An element of the item, put in place of one with the same tag
    private static void PutElement(void* item, int group, int element, string vr, byte[] value)
    {
        var state = Get<ItemState>(item);
        var old = state.Elements.FirstOrDefault(e => Get<DataObject>((void*)e) is DataObject o && o.Group == group && o.Element == element);
        var block = @new(64u);
        Set(block, new ElementState { Group = (ushort)group, Element = (ushort)element, VR = vr, Value = value, Length = (uint)value.Length });
        Own(item, (IntPtr)block);
        if (old != IntPtr.Zero)
            state.Elements[state.Elements.IndexOf(old)] = (IntPtr)block;
        else
        {
            state.Elements.Add((IntPtr)block);
            state.Elements.Sort((a, b) => Key(a).CompareTo(Key(b)));
        }
    }

    private static uint Key(IntPtr block) => Get<DataObject>((void*)block) is DataObject o ? (uint)o.Group << 16 | o.Element : 0;

    private static byte[] Padded(string text) => Encoding.ASCII.GetBytes(text.Length % 2 == 0 ? text : text + " ");

    // The pixel module of the frames' values (color interleaved), bits of each stored
    private static int PutPixelModule(ImageState state, void* item, IList<int[]> frames, int bits, bool signed, string photometric, int planar)
    {
        planar = planar == 2 ? state.PlanarConfiguration : planar;   // 2: as the dataset had it
        var data = new List<byte>();
        int pixels = state.Rows * state.Columns;
        foreach (var output in frames)
            for (int i = 0; i < output.Length; i++)
            {
                int source = planar == 1 && state.Samples == 3 ? (i % pixels) * 3 + i / pixels : i;
                data.Add((byte)output[source]);
                if (bits > 8)
                    data.Add((byte)(output[source] >> 8));
            }
        if (data.Count % 2 == 1)
            data.Add(0);
        int allocated = bits > 8 ? 16 : 8;
        PutElement(item, 0x0028, 0x0002, "US", BitConverter.GetBytes((ushort)state.Samples));
        PutElement(item, 0x0028, 0x0004, "CS", Padded(photometric));
        if (state.Samples == 3)
            PutElement(item, 0x0028, 0x0006, "US", BitConverter.GetBytes((ushort)(planar == 1 ? 1 : 0)));
        PutElement(item, 0x0028, 0x0008, "IS", Padded(frames.Count.ToString()));
        PutElement(item, 0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)state.Rows));
        PutElement(item, 0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)state.Columns));
        PutElement(item, 0x0028, 0x0100, "US", BitConverter.GetBytes((ushort)allocated));
        PutElement(item, 0x0028, 0x0101, "US", BitConverter.GetBytes((ushort)bits));
        PutElement(item, 0x0028, 0x0102, "US", BitConverter.GetBytes((ushort)(bits - 1)));
        PutElement(item, 0x0028, 0x0103, "US", BitConverter.GetBytes((ushort)(signed ? 1 : 0)));
        PutElement(item, 0x7FE0, 0x0010, allocated == 8 ? "OB" : "OW", data.ToArray());
        return 1;
    }

    // writeFrameToDataset(item, bits, frame, planar): the rendered frame, monochrome as MONOCHROME2
    // (mapped back through the inverse presentation LUT where one is set), color as RGB
    internal static int WriteFrameToDataset(DiImage* handle, DcmItem* item, uint frame, int bits, int planar)
    {
        var state = ImageOf(handle);
        var output = Get<ItemState>(item) == null ? null : Render(state, bits, frame);
        if (output == null)
            return 0;
        bits = OutputBits(state, bits);
        if (state.InversePresentationLut != null && state.Samples == 1)
            output = output.Select(v => (int)Math.Round(state.InversePresentationLut.Map(v / (double)((1 << bits) - 1) * (state.InversePresentationLut.Data.Length - 1) + state.InversePresentationLut.First) * ((1 << bits) - 1))).ToArray();
        return PutPixelModule(state, item, new[] { output }, bits, false, state.Samples == 3 ? "RGB" : "MONOCHROME2", planar);
    }

    // writeImageToDataset(item, mode, planar): the pixel values after the modality transform, flipped
    // and rotated as the image is; bits stored fit the values used (mode 0) or possible (mode 1)
    internal static int WriteImageToDataset(DicomImage* image, DcmItem* item, int mode, int planar)
    {
        var state = ImageOf(image);
        if (state == null || Get<ItemState>(item) == null)
            return 0;
        var frames = state.Frames.Select(f => f.Select(v => (int)Math.Round(v)).ToArray()).ToList();
        double min = mode == 0 ? frames.Min(f => f.Min()) : state.MinValue, max = mode == 0 ? frames.Max(f => f.Max()) : state.MaxValue;
        bool signed = min < 0;
        int bits = 1;
        while (signed ? min < -(1 << (bits - 1)) || max >= 1 << (bits - 1) : max >= 1 << bits)
            bits++;
        if (bits > 16)
            return 0;
        var photometric = state.Samples == 3 ? "RGB" : state.Interpretation == EP_Interpretation.EPI_Monochrome1 ? "MONOCHROME1" : "MONOCHROME2";
        return PutPixelModule(state, item, frames, bits, signed, photometric, planar);
    }
}
