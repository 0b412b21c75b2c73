using System.Runtime.ExceptionServices;

namespace DCMTK.NET
{
    /// <summary>Dcm 独特的 tag 标识符</summary>
    public class DcmUniqueIdentifier : DcmByteString
    {
        internal readonly _internal.UniqueIdentifierHandle _dcmtk;

        #region accessor methods

        public void PlaceholderUniqueIdentifier()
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
