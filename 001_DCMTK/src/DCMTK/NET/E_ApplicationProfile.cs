#pragma warning disable 1591

namespace DCMTK.NET
{
  public enum E_ApplicationProfile
  {
    AP_GeneralPurpose = 0,
    /// <summary>
    /// Shares 0 with AP_GeneralPurpose, so turning 0 back into a name cannot tell the two apart.
    /// </summary>
    AP_Default = 0,
    AP_GeneralPurposeDVD = 1,
    AP_GeneralPurposeMIME = 14,
    AP_USBandFlash = 12,
    AP_MPEG2MPatMLDVD = 15,
    AP_BasicCardiac = 16,
    AP_XrayAngiographic = 17,
    AP_XrayAngiographicDVD = 18,
    AP_DentalRadiograph = 19,
    AP_CTandMR = 20,
    AP_UltrasoundIDSF = 21,
    AP_UltrasoundSCSF = 22,
    AP_UltrasoundCCSF = 23,
    AP_UltrasoundIDMF = 24,
    AP_UltrasoundSCMF = 25,
    AP_UltrasoundCCMF = 26,
    AP_TwelveLeadECG = 27,
    AP_HemodynamicWaveform = 28
  }
}
