using System.Runtime.ExceptionServices;

namespace DCMTK.NET
{
    /// <summary>的 tag Dcm 时间</summary>
    public class DcmTime : DcmByteString
    {
        internal readonly _internal.TimeHandle _dcmtk;

        #region accessor methods

        public void PlaceholderTime()
        {
        }
        #endregion

        /// <summary>Releases unmanaged and - optionally - managed resources</summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    this._dcmtk.Dispose();
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
