/*
 * Forms the root of the managed wrappers around native objects. Each DcmObject creates an owning
 * container (_obj) and a handle that reads the native pointer out of it. Subclasses add their own
 * handle fields, which hide the base one, and point them at the same container. Every query passes
 * that pointer to a Module1 function and then calls GC.KeepAlive, so the wrapper and its container
 * stay reachable until the native call returns. Dispose(true) drops the handle first and then lets
 * the container free the native object.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using DCMTK.NET._internal;

namespace DCMTK.NET
{
    /// <summary>Base of every element, item and sequence. Each class level holds its own handle to the one container.</summary>
    public abstract class DcmObject : IDisposable
    {
        internal readonly ObjectHandle _obj;
        internal readonly DcmObjectHandle _dcmtk;

        private protected DcmObject()
        {
            _obj = new ObjectHandle();
            _dcmtk = new DcmObjectHandle();
            // The handle keeps only the container reference and re-reads pObj on every call. It
            // can therefore be wired here while pObj is still null and filled in later by a
            // subclass's InitObj.
            _dcmtk.set_obj(_obj);
        }

        /// <summary>
        /// The defaults are implicit little endian and undefined length. The managed enum values
        /// are cast straight to the native enums, so their numbers must match.
        /// </summary>
        public virtual uint getLength() => this.getLength(E_TransferSyntax.EXS_LittleEndianImplicit, E_EncodingType.EET_UndefinedLength);

        public virtual unsafe uint getLength(E_TransferSyntax xfer, E_EncodingType enctype)
        {
            uint ret = Module1.GetObjectLength(_dcmtk.op_Implicit(), (global::E_TransferSyntax)xfer, (global::E_EncodingType)enctype);
            GC.KeepAlive(this);
            return ret;
        }

        public virtual bool isEmpty() => this.isEmpty(true);

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool isEmpty([MarshalAs(UnmanagedType.U1)] bool normalize)
        {
            bool ret = Module1.IsObjectEmpty(_dcmtk.op_Implicit(), normalize);
            GC.KeepAlive(this);
            return ret;
        }

        public virtual bool containsExtendedCharacters() => this.containsExtendedCharacters(false);

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool containsExtendedCharacters([MarshalAs(UnmanagedType.U1)] bool checkAllStrings)
        {
            bool ret = Module1.ContainsExtendedCharacters(_dcmtk.op_Implicit(), checkAllStrings);
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// The defaults are EGL_noChange for group lengths and a maxReadLength of 4096.
        /// </summary>
        public virtual OFCondition read(DcmInputStream inStream, E_TransferSyntax xfer) => this.read(inStream, xfer, E_GrpLenEncoding.EGL_noChange, 4096u);

        public virtual unsafe OFCondition read(DcmInputStream inStream, E_TransferSyntax xfer, E_GrpLenEncoding glenc, uint maxReadLength)
        {
            var ret = new OFCondition(Module1.ReadObject(_dcmtk.op_Implicit(), inStream._dcmtk.op_Implicit(), (global::E_TransferSyntax)xfer, (global::E_GrpLenEncoding)glenc, maxReadLength));
            // inStream is kept alive as well, because only its raw pointer reaches the native
            // read.
            GC.KeepAlive(inStream);
            GC.KeepAlive(this);
            return ret;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // After this call the base handle holds no container, so any later call
                    // through it throws NullReferenceException in _ptr. The finally still frees
                    // the native object through _obj even if this line throws.
                    _dcmtk.Dispose();
                }
                finally
                {
                    _obj.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    /// <summary>Base of the elements: a tag and a value.</summary>
    public abstract class DcmElement : DcmObject
    {
        internal readonly ElementHandle _dcmtk;

        /// <summary>
        /// This runs after the DcmObject constructor, so _obj already exists. pObj is still null at
        /// this point, and the concrete subclass fills it in.
        /// </summary>
        private protected DcmElement()
        {
            _dcmtk = new ElementHandle();
            _dcmtk.set_obj(_obj);
        }

        /// <summary>
        /// The base handle and the container are released first, then this class's handle. When
        /// disposing is false, only the base is called, and it does nothing in that case.
        /// </summary>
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
    /// <summary>
    /// This handle never owns memory. Dispose only drops the container reference, and freeing is
    /// left to the container.
    /// </summary>
    internal class DcmObjectHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        private unsafe global::DcmObject* _ptr()
        {
            var ret = (global::DcmObject*)_obj.get_obj();
            GC.KeepAlive(this);
            return ret;
        }
        internal DcmObjectHandle()
        {
            _obj = null;
        }
        internal void set_obj(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        internal unsafe global::DcmObject* op_Implicit()
        {
            return _ptr();
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            _obj = null;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    internal unsafe class ElementHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        private global::DcmElement* _ptr()
        {
            void* ptr = this._obj.get_obj();
            GC.KeepAlive(this);
            return (global::DcmElement*)ptr;
        }
        internal ElementHandle()
        {
            this._obj = null;
        }
        internal void set_obj(_i_dcmtk_object_container obj)
        {
            this._obj = obj;
        }
        internal global::DcmElement* NativePointer()
        {
            return this._ptr();
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            this._obj = null;
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
