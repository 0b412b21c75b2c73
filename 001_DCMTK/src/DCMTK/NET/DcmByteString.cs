/*
 * Wraps a byte-string element around a native object. The constructor creates a typed handle and
 * passes it the object container inherited from the base element. The parameterless accessors
 * forward to overloads with fixed defaults: little-endian implicit transfer syntax with
 * undefined-length encoding, false, and true. Dispose lets the base class clean up first and then
 * disposes the handle.
 */
using System.Runtime.ExceptionServices;

namespace DCMTK.NET
{
    /// <summary>的 tag Dcm 字节字符串</summary>
    public class DcmByteString : DcmElement
    {
        internal readonly _internal.ByteStringHandle _dcmtk;

        private protected DcmByteString()
        {
            this._dcmtk = new _internal.ByteStringHandle();
            // The handle reads its native pointer only through this container, so it must be
            // linked here before any NativePointer call.
            this._dcmtk.set_obj(this._obj);
        }

        #region accessor methods

        /// <summary>获取长度</summary>
        public override uint getLength() => this.getLength(E_TransferSyntax.EXS_LittleEndianImplicit, E_EncodingType.EET_UndefinedLength);

        /// <summary>包含扩展字符</summary>
        public unsafe override bool containsExtendedCharacters() => this.containsExtendedCharacters(false);

        /// <summary>是否为空</summary>
        public override bool isEmpty() => this.isEmpty(true);

        public void PlaceholderByteString()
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
                    // This is in a finally block, so the handle is disposed even if the base
                    // disposal throws.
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
