/*
 * These are managed copies of native toolkit enums. DcmObject casts them straight to the native
 * types, so each number must stay equal to its native counterpart. Warning 1591 (missing XML
 * comment) is turned off for this file.
 */
#pragma warning disable 1591

namespace DCMTK.NET
{
    // The managed enums carry the members and numbers of the native ones of the same name.

    public enum DcmEVR
    {
        /// <summary>
        /// Numbers 31 to 38 have no name here. Casting such a native value still gives a valid
        /// DcmEVR, just an unnamed one.
        /// </summary>
        EVR_AE = 0, EVR_AS = 1, EVR_AT = 2, EVR_CS = 3, EVR_DA = 4, EVR_DS = 5, EVR_DT = 6, EVR_FL = 7, EVR_FD = 8,
        EVR_IS = 9, EVR_LO = 10, EVR_LT = 11, EVR_OB = 12, EVR_OF = 13, EVR_OW = 14, EVR_PN = 15, EVR_SH = 16,
        EVR_SL = 17, EVR_SQ = 18, EVR_SS = 19, EVR_ST = 20, EVR_TM = 21, EVR_UI = 22, EVR_UL = 23, EVR_US = 24,
        EVR_UT = 25, EVR_ox = 26, EVR_xs = 27, EVR_lt = 28, EVR_na = 29, EVR_up = 30, EVR_UNKNOWN = 39, EVR_UN = 40
    }

    /// <summary>
    /// Value 1 is skipped, so only these two numbers have names.
    /// </summary>
    public enum E_TransferSyntax { EXS_LittleEndianImplicit = 0, EXS_LittleEndianExplicit = 2 }

    public enum E_EncodingType { EET_ExplicitLength = 0, EET_UndefinedLength = 1 }

    public enum E_GrpLenEncoding { EGL_noChange = 0 }

    public enum EP_Interpretation { EPI_Unknown = 0, EPI_Missing = 1, EPI_Monochrome1 = 2, EPI_Monochrome2 = 3, EPI_RGB = 5 }

    public enum EP_Polarity { EPP_Normal = 0, EPP_Reverse = 1 }

    public enum EF_VoiLutFunction { EFV_Default = 0, EFV_Linear = 1, EFV_Sigmoid = 2 }

    public enum EL_BitsPerTableEntry { ELM_UseValue = 0, ELM_IgnoreValue = 1, ELM_CheckValue = 2 }

    public enum ES_PresentationLut { ESP_Default = 0, ESP_Identity = 1, ESP_Inverse = 2 }

    public enum EM_Overlay { EMO_Default = 0, EMO_Replace = 1, EMO_ThresholdReplace = 2, EMO_Complement = 3, EMO_InvertBitmap = 4, EMO_RegionOfInterest = 5, EMO_BitmapShutter = 6 }
}
