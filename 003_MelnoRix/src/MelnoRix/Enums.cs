namespace MelnoRix
{
    /// <summary>
    /// What a DataAccess progress callback reports: the size of the file, or the bytes received so far.
    /// </summary>
    public enum ProgressKind
    {
        FileSize,
        FileDownloaded,
        DownloadViewer
    }

    /// <summary>
    /// DICOM Graphic Type of a graphic annotation (0070,0023)
    /// </summary>
    public enum DicomGraphType
    {
        POINT,
        POLYLINE,
        INTERPOLATED,
        CIRCLE,
        ELLIPSE
    }

    /// <summary>
    /// Step of a ScanTask
    /// </summary>
    public enum ScanStatus
    {
    }
}
