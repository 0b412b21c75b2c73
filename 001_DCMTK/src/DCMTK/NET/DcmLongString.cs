/*
 * Creates a long-string element backed by a newly built native object. The constructor makes a
 * handle first. InitObj then allocates raw native memory and constructs the object in it from the
 * tag's native pointer and the given length. It stores the resulting pointer in the shared
 * container and links that container to the handle. Dispose runs the base cleanup and then
 * disposes the handle.
 */
using System;
using System.Runtime.ExceptionServices;
using DCMTK.NET._internal;

namespace DCMTK.NET
{
    /// <summary>Dcm 长 tag 字符串</summary>
    public class DcmLongString : DcmCharString
    {
        internal readonly LongStringHandle _dcmtk;

        public DcmLongString(DcmTag tag, uint len)
        {
            _dcmtk = new LongStringHandle();
            InitObj(tag, len);
        }

        #region accessor methods

        private unsafe void InitObj(DcmTag tag, uint len) {
            // The same byte count is passed to the matching delete below, so the two numbers must
            // stay equal.
            global::DcmLongString* memory = (global::DcmLongString*)Module1.@new(84u);
            bool constructed = false;
            global::DcmLongString* created;
            try
            {
                created = memory != null
                    ? Module1.ConstructLongString(memory, tag._dcmtk.op_Implicit(), len)
                    : null;
                constructed = true;
            }
            finally
            {
                // If the native constructor throws, constructed is still false and the raw
                // allocation is released here before the exception propagates. On success the
                // memory is kept.
                if (!constructed)
                {
                    Module1.delete(memory, 84u);
                }
            }
            // If the allocation returned null, created is null and a null pointer is stored.
            _obj.pObj = (global::DcmObject*)created;
            _dcmtk.set_obj(_obj);
            // Keeps this wrapper reachable until the pointer has been stored and handed to the
            // handle.
            GC.KeepAlive(this);
        }

        public void PlaceholderLongString()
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
