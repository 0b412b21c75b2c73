using System.Runtime.ExceptionServices;

namespace DCMTK.NET
{
    /// <summary>Dcm 字符的 tag 字符串</summary>
    public class DcmCharString : DcmByteString
    {
        internal readonly _internal.CharStringHandle _dcmtk;

        private protected DcmCharString()
        {
            this._dcmtk = new _internal.CharStringHandle();
            this._dcmtk.set_obj(this._obj);
        }

        #region accessor methods

        /// <summary>包含扩展字符</summary>
        public unsafe override bool containsExtendedCharacters() => this.containsExtendedCharacters(false);

        public void PlaceholderCharString()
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
