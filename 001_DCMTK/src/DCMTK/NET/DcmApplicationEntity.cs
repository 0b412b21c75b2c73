using System.Runtime.ExceptionServices;

namespace DCMTK.NET
{
    /// <summary>的 tag Dcm 应用 实体</summary>
    public class DcmApplicationEntity : DcmByteString
    {
        internal readonly _internal.ApplicationEntityHandle _dcmtk;

        #region accessor methods

        public void PlaceholderApplicationEntity()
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
