using System.Runtime.ExceptionServices;

namespace DCMTK.NET
{
    /// <summary>Dcm 整数的 tag 字符串</summary>
    public class DcmIntegerString : DcmByteString
    {
        internal readonly _internal.IntegerStringHandle _dcmtk;

        #region accessor methods

        public void PlaceholderIntegerString()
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
