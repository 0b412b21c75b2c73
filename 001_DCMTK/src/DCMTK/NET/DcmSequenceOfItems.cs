/*
 * Wraps a native sequence-of-items element. The constructor creates a handle, and InitObj
 * allocates and constructs the native object from the tag, length and readAsUN flag. InitObj then
 * records the pointer and an ownership flag in the shared container. The parameterless overloads
 * forward to full versions with fixed defaults, for example insert(item) calls insert(item,
 * uint.MaxValue, false). Inserting an item clears that item's bFree flag. Dispose runs the base
 * cleanup and then disposes the handle.
 */
using System.Runtime.ExceptionServices;

namespace DCMTK.NET
{
    /// <summary>Dcm 项目序列</summary>
    public class DcmSequenceOfItems : DcmElement
    {
        internal readonly _internal.SequenceOfItemsHandle _dcmtk;

        public DcmSequenceOfItems(DcmTag tag, uint len, bool readAsUN)
        {
            this._dcmtk = new _internal.SequenceOfItemsHandle();
            this.InitObj(tag, len, readAsUN, true);
        }

        #region accessor methods

        /// <summary>
        /// bFree is written into the container after the pointer is stored. The public constructor
        /// always passes true.
        /// </summary>
        private unsafe void InitObj(DcmTag tag, uint len, bool readAsUN, bool bFree)
        {
            // This byte count must equal the one passed to delete in the finally block below.
            global::DcmSequenceOfItems* memory = (global::DcmSequenceOfItems*)Module1.@new(80u);
            bool constructed = false;
            global::DcmSequenceOfItems* created;
            try
            {
                created = memory != null
                    ? Module1.ConstructSequenceOfItems(memory, tag._dcmtk.op_Implicit(), len, readAsUN)
                    : null;
                constructed = true;
            }
            finally
            {
                // Frees the raw memory only when the native constructor threw. A successful
                // construction keeps it.
                if (!constructed)
                {
                    Module1.delete(memory, 80u);
                }
            }
            // If allocation returned null, a null pointer is stored here.
            this._obj.pObj = (global::DcmObject*)created;
            this._dcmtk.set_obj(this._obj);
            this._obj.bFree = bFree;
        }

        /// <summary>获取长度</summary>
        public override uint getLength() => this.getLength(E_TransferSyntax.EXS_LittleEndianImplicit, E_EncodingType.EET_UndefinedLength);

        /// <summary>读取</summary>
        public override OFCondition read(DcmInputStream inStream, E_TransferSyntax xfer) => this.read(inStream, xfer, E_GrpLenEncoding.EGL_noChange, 4096u);

        /// <summary>包含扩展字符</summary>
        public override bool containsExtendedCharacters() => this.containsExtendedCharacters(false);

        /// <summary>插入项目</summary>
        public virtual OFCondition insert(DcmItem item) => this.insert(item, uint.MaxValue, false);

        /// <summary>在指定位置插入项目</summary>
        public virtual unsafe OFCondition insert(DcmItem item, uint where, bool before)
        {
            // Passes both native pointers to the native insert. For insert(item), where is
            // uint.MaxValue and before is false.
            var ret = new OFCondition(Module1.InsertItem(this._dcmtk.NativePointer(), item._dcmtk.op_Implicit(), where, before));
            // After the call, the item's container no longer has bFree set. This is done whatever
            // condition the native call returned.
            item._obj.bFree = false;
            // Both wrappers stay reachable until the native call has finished with their pointers.
            System.GC.KeepAlive(item);
            System.GC.KeepAlive(this);
            return ret;
        }

        /// <summary>是否为空</summary>
        public override bool isEmpty() => this.isEmpty(true);

        public void PlaceholderSequenceOfItems()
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
