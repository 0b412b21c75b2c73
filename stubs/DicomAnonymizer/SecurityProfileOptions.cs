// Stand-in for the SecurityProfileOptions type of the DICOM anonymizer library,
// which no registry here serves. Declaration only: MelnoRix only names the type.
namespace DicomAnonymizer
{
    [System.Flags]
    public enum SecurityProfileOptions
    {
    }
}
