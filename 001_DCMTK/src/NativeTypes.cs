using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Native toolkit types that the wrapper points at. Sizes are the blocks the wrapper allocates;
// the fields are the ones it reads itself (see DcmTagKey, DcmDictEntry, DicomImage).

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct DcmTagKey
{
    /// <summary>
    /// With sequential layout, group sits at byte offset 0 and element at offset 2. Each is 16
    /// bits, so the two fields cover the struct's whole 4 bytes.
    /// </summary>
    internal ushort group;
    internal ushort element;
}

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass]
internal struct DcmTag
{
    /// <summary>
    /// Only the first 4 of the 40 bytes are described here: group at offset 0, element at offset 2.
    /// Managed code never touches the remaining 36 bytes, which stay owned by the native object.
    /// </summary>
    internal ushort group;
    internal ushort element;
}

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 56), NativeCppClass]
internal struct DcmDictEntry
{
    /// <summary>
    /// Same start as DcmTag: group at offset 0 and element at offset 2. Only these 4 of the 56
    /// bytes are read directly.
    /// </summary>
    internal ushort group;
    internal ushort element;
}

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct DcmVR { private int _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct OFCondition { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 20), NativeCppClass]
internal struct DcmHashDict { private int _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct DcmHashDictIterator { private int _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass]
internal struct DcmDataDictionary { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
internal struct DcmInputStream { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass]
internal struct DcmInputBufferStream { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass]
internal struct DcmInputFileStream { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 48), NativeCppClass]
internal struct DcmObject { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 56), NativeCppClass]
internal struct DcmElement { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 64), NativeCppClass]
internal struct DcmItem { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmSequenceOfItems { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 64), NativeCppClass]
internal struct DcmUnsignedShort { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 72), NativeCppClass]
internal struct DcmByteString { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 76), NativeCppClass]
internal struct DcmCharString { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 84), NativeCppClass]
internal struct DcmLongString { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmAgeString { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmApplicationEntity { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmCodeString { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmDate { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmDateTime { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmDecimalString { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmIntegerString { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmTime { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
internal struct DcmUniqueIdentifier { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 20), NativeCppClass]
internal struct DicomImage { private int _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct DiImage { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
internal struct DicomDirInterface { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct FMJPEG2KRepresentationParameter { private long _storage; }

/// <exclude />
[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct DJ_RPLossy { private long _storage; }

/// <summary>
/// Each constant carries an explicit value, so reordering or inserting names here does not shift
/// any number.
/// </summary>
internal enum DcmEVR
{
    EVR_AE = 0, EVR_AS = 1, EVR_AT = 2, EVR_CS = 3, EVR_DA = 4, EVR_DS = 5, EVR_DT = 6, EVR_FL = 7, EVR_FD = 8,
    EVR_IS = 9, EVR_LO = 10, EVR_LT = 11, EVR_OB = 12, EVR_OF = 13, EVR_OW = 14, EVR_PN = 15, EVR_SH = 16,
    EVR_SL = 17, EVR_SQ = 18, EVR_SS = 19, EVR_ST = 20, EVR_TM = 21, EVR_UI = 22, EVR_UL = 23, EVR_US = 24,
    /// <summary>
    /// The numbering is not contiguous: nothing is assigned from 31 to 38. Values cast from native
    /// ints in that gap, or above 40, have no named member, though the cast itself still succeeds.
    /// </summary>
    EVR_UT = 25, EVR_ox = 26, EVR_xs = 27, EVR_lt = 28, EVR_na = 29, EVR_up = 30, EVR_UNKNOWN = 39, EVR_UN = 40
}

/// <summary>
/// Only values 0 and 2 are named. Code that casts other numbers gets an unnamed E_TransferSyntax
/// value.
/// </summary>
internal enum E_TransferSyntax { EXS_LittleEndianImplicit = 0, EXS_LittleEndianExplicit = 2 }

/// <summary>
/// The two constants that differ only in how the length field of an encoded value is written.
/// </summary>
internal enum E_EncodingType { EET_ExplicitLength = 0, EET_UndefinedLength = 1 }

/// <summary>
/// Only the value 0 is declared.
/// </summary>
internal enum E_GrpLenEncoding { EGL_noChange = 0 }

/// <summary>
/// Value 4 has no named member, so EPI_RGB is 5 rather than following EPI_Monochrome2.
/// </summary>
internal enum EP_Interpretation { EPI_Unknown = 0, EPI_Missing = 1, EPI_Monochrome1 = 2, EPI_Monochrome2 = 3, EPI_RGB = 5 }

internal enum EP_Polarity { EPP_Normal = 0, EPP_Reverse = 1 }

/// <summary>
/// Value 0 keeps the default, and the other two name a specific function.
/// </summary>
internal enum EF_VoiLutFunction { EFV_Default = 0, EFV_Linear = 1, EFV_Sigmoid = 2 }

/// <summary>
/// Three choices for handling a bits-per-entry value: use it, ignore it or check it.
/// </summary>
internal enum EL_BitsPerTableEntry { ELM_UseValue = 0, ELM_IgnoreValue = 1, ELM_CheckValue = 2 }

internal enum ES_PresentationLut { ESP_Default = 0, ESP_Identity = 1, ESP_Inverse = 2 }

/// <summary>
/// Values run contiguously from 0 to 6 with no gaps.
/// </summary>
internal enum EM_Overlay { EMO_Default = 0, EMO_Replace = 1, EMO_ThresholdReplace = 2, EMO_Complement = 3, EMO_InvertBitmap = 4, EMO_RegionOfInterest = 5, EMO_BitmapShutter = 6 }
