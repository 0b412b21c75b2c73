using System;
using System.Collections.Generic;

namespace MelnoRix.Entities
{
    public class FileData
    {
        public long Id;

        public FileType FileType;

        public bool IsDocument;

        public string FileExt;
    }

    /// <summary>
    /// Backup
    /// </summary>
    public class BackupParam
    {
        public string Reason;
        public Dictionary<int, FileType[]> Files;
    }

    public class UploadFileData
    {
        public long? SeriesId;

        public int? LinkId; // Id of Encounter or Patient or Appointment

        /// <summary>
        /// Type of Linked Entity
        /// </summary>
        public LinkKind LinkKind;

        public int[] ProcedureIds;

        public FileType FileType;

        /// <summary>
        /// Patient File
        /// </summary>
        public bool IsUserFile;

        /// <summary>
        /// QR Data
        /// </summary>
        public string QRData;

        /// <summary>
        /// New Series Flag
        /// </summary>
        public bool SeriesImage;
    }
    
    public class UploadFileResult
    {
        /// <summary>
        /// Id of File
        /// </summary>
        public long FileId;

        /// <summary>
        /// Id of Series
        /// </summary>
        public long? SeriesId;
    }

    /// <summary>
    /// FileType
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Unknown is zero, so any FileType field left unset holds it.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Each value is the character code of the letter in its comment, so 82 is 'R' and 70 is
        /// 'F'. Renumbering one changes its letter.
        /// </summary>
        Reqsheet = 82, //R,

        Worksheet = 87, //W,

        Study = 83, //S,

        Report = 70, //F,

        Form = 84, //T,

        Other = 79, //O,
    }

    /// <summary>
    /// LinkKind
    /// </summary>
    public enum LinkKind
    {
        /// <summary>
        /// Encounter is zero, so a LinkKind left unset reads as Encounter, even when LinkId is
        /// null.
        /// </summary>
        Encounter = 0,

        Patient = 1,

        Appointment = 2,
    }
}
