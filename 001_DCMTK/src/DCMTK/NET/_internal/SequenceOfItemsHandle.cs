/*
 * Declares an assembly-level marker attribute, and a handle that gives typed access to a native
 * sequence-of-items object through a shared object container. DcmSequenceOfItems creates the
 * handle and links the container after constructing the native object. NativePointer supplies the
 * pointer that insert passes to the native call. Dispose only drops the container reference and
 * does not release the native object.
 */
namespace vc.cppcli.attributes.al
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : global::System.Attribute
    {
        /// <summary>
        /// The name argument is discarded, so the attribute holds no state.
        /// </summary>
        public CppInlineNamespaceAttribute(string name) {
        }
    }
}

namespace DCMTK.NET._internal
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal unsafe class SequenceOfItemsHandle : IDisposable
    {
        internal SequenceOfItemsHandle()
        {
            this._obj = null;
        }

        internal void set_obj(_i_dcmtk_object_container obj)
        {
            this._obj = obj;
        }

        #region IDisposable methods

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            this._obj = null;
        }
        #endregion

        #region IDisposable interface methods

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        #endregion

        #region accessor methods

        private global::DcmSequenceOfItems* _ptr()
        {
            // Before set_obj, or after Dispose clears _obj, this throws NullReferenceException.
            void* ptr = this._obj.get_obj();
            GC.KeepAlive(this);
            return (global::DcmSequenceOfItems*)ptr;
        }
        #endregion

        internal global::DcmSequenceOfItems* NativePointer()
        {
            return this._ptr();
        }

        private _i_dcmtk_object_container _obj;
    }
}
