/*
 * Wraps a native unsigned short element created for a given tag and length. Construction runs
 * DcmObject, then DcmElement, then this class, so three handles end up reading one container.
 * InitObj builds the native element in a 64-byte block and stores it there. Dispose works from the
 * base downwards: it frees the native element before the element and unsigned-short handles let
 * go.
 */
using System;
using System.Runtime.ExceptionServices;
using DCMTK.NET._internal;

namespace DCMTK.NET
{
    /// <summary>Dcm 无符号短整数</summary>
    public class DcmUnsignedShort : DcmElement
    {
        internal readonly UnsignedShortHandle _dcmtk;

        public DcmUnsignedShort(DcmTag tag, uint len)
        {
            _dcmtk = new UnsignedShortHandle();
            InitObj(tag, len);
        }

        private unsafe void InitObj(DcmTag tag, uint len)
        {
            global::DcmUnsignedShort* memory = (global::DcmUnsignedShort*)Module1.@new(64u);
            bool constructed = false;
            global::DcmUnsignedShort* created;
            try
            {
                // tag must be non-null. Reading its handle would throw inside the try, which
                // leaves constructed false, so the raw block is freed.
                created = memory != null
                    ? Module1.ConstructUnsignedShort(memory, tag._dcmtk.op_Implicit(), len)
                    : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(memory, 64u);
                }
            }
            _obj.pObj = (global::DcmObject*)created;
            _dcmtk.set_obj(_obj);
            GC.KeepAlive(this);
        }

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

namespace DCMTK.NET._internal
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Casts the shared container's pointer to the unsigned short type. obj() throws
    /// NullReferenceException once Dispose has cleared _obj.
    /// </summary>
    internal class UnsignedShortHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        private unsafe global::DcmUnsignedShort* _ptr() { void* ret = _obj.get_obj(); GC.KeepAlive(this); return (global::DcmUnsignedShort*)ret; }
        internal UnsignedShortHandle() { _obj = null; }
        internal void set_obj(_i_dcmtk_object_container obj) { _obj = obj; }
        internal unsafe global::DcmUnsignedShort* obj() { return _ptr(); }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) { _obj = null; }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
