/*
 * Wraps a native item. The constructor builds the native item in a 64-byte block and stores it in
 * the container inherited from DcmObject. It then points this class's own handle, which hides the
 * base one, at that same container. Dispose releases the base handle and the container before this
 * handle.
 */
using System;
using System.Runtime.ExceptionServices;
using DCMTK.NET._internal;

namespace DCMTK.NET
{
    /// <summary>Dcm 数据项</summary>
    public class DcmItem : DcmObject
    {
        internal readonly ItemHandle _dcmtk;

        public DcmItem()
        {
            _dcmtk = new ItemHandle();
            InitObj();
        }

        private unsafe void InitObj()
        {
            global::DcmItem* memory = (global::DcmItem*)Module1.@new(64u);
            bool constructed = false;
            global::DcmItem* created;
            try
            {
                created = memory != null ? Module1.ConstructItem(memory) : null;
                constructed = true;
            }
            finally
            {
                // If ConstructItem throws, only the raw block is freed. A null allocation skips
                // construction and leaves pObj null.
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
