#region Auto-generated classes for DcmTagKey======================================

namespace DCMTK.NET {
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using DCMTK.NET._internal;

    /// <summary>
    /// Managed view of a native DcmTagKey (group, element). Every accessor reads or writes the
    /// native fields directly, so nothing is cached on the managed side.
    /// </summary>
    public class DcmTagKey : IDisposable
    {
        private protected readonly TagKeyObject _obj;
        internal readonly DcmTagKeyHandle _dcmtk;

        /// <summary>
        /// Creates the container and the handle. DcmTag and DcmDictEntry start here and give the
        /// container their own native object in their InitObj.
        /// </summary>
        private protected DcmTagKey()
        {
            _obj = new TagKeyObject();
            _dcmtk = new DcmTagKeyHandle(_obj);
        }

        public DcmTagKey(System.UInt16 g, System.UInt16 e) : this()
        {
            InitObj(g, e);
        }

        /// <summary>
        /// The native key is a plain (group, element) pair, so it is filled in here.
        /// </summary>
        private unsafe void InitObj(System.UInt16 g, System.UInt16 e)
        {
            global::DcmTagKey* allocated = (global::DcmTagKey*)Module1.@new(4u);
            if (allocated != null)
            {
                allocated->group = g;
                allocated->element = e;
            }
            _obj.pObj = allocated;
            System.GC.KeepAlive(this);
        }


        /// <summary>
        /// Both fields are written through one pointer fetch. Any 16-bit values are accepted
        /// without validation, e.g. set(0x0010, 0x0010).
        /// </summary>
        public unsafe void set(System.UInt16 g, System.UInt16 e)
        {
            {
                global::DcmTagKey* target = _dcmtk.GetTagKey();
                target->group = g;
                target->element = e;
            }
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies group and element of the given key into this object.
        /// </summary>
        /// <param name="key">the object to copy into this object</param>
        public unsafe void set(DcmTagKey key)
        {
            {
                // The source pointer is read before the target. A null key throws
                // NullReferenceException before anything is written. Passing this object copies
                // the values onto themselves unchanged.
                global::DcmTagKey* source = key._dcmtk.GetTagKey();
                global::DcmTagKey* target = _dcmtk.GetTagKey();
                target->group = source->group;
                target->element = source->element;
            }
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// set group value
        /// </summary>
        /// <param name="g">group value</param>
        public unsafe void setGroup(System.UInt16 g)
        {
            // Only the group changes; the element keeps its current value.
            _dcmtk.GetTagKey()->group = g;
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// set element value
        /// </summary>
        /// <param name="e">element value</param>
        public unsafe void setElement(System.UInt16 e)
        {
            _dcmtk.GetTagKey()->element = e;
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// get group value
        /// </summary>
        /// <returns> group value </returns>
        public unsafe System.UInt16 getGroup()
        {
            // The value is copied out before KeepAlive, so it stays valid after the native access
            // ends.
            System.UInt16 ret = _dcmtk.GetTagKey()->group;
            System.GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// get element value
        /// </summary>
        /// <returns> element value </returns>
        public unsafe System.UInt16 getElement()
        {
            System.UInt16 ret = _dcmtk.GetTagKey()->element;
            System.GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// checks if the tag represents a "group length" tag (00gg,0000)
        /// </summary>
        /// <returns>
        /// true if this is a group length tag, false otherwise.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe System.Boolean isGroupLength()
        {
            // The result comes straight from Module1.IsGroupLength on the native key. The one-byte return
            // marshalling matches a native bool.
            System.Boolean ret = Module1.IsGroupLength(_dcmtk.GetTagKey());
            System.GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// checks if the tag represents a private tag (group gggg with gggg&gt;7 and gggg!=0xffff)
        /// </summary>
        /// <returns>
        /// returns true if the tag is a private tag, false otherwise.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe System.Boolean isPrivate()
        {
            // The result comes straight from Module1.IsPrivate on the native key, with no managed check
            // added.
            System.Boolean ret = Module1.IsPrivate(_dcmtk.GetTagKey());
            System.GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// checks if the tag represents a private reservation tag (tag is defined in a private group,
        /// group number is odd and 0x0010 &lt;= elem &lt;= 0x00ff)
        /// </summary>
        /// <returns>
        /// returns true if the tag is a private reservation, false otherwise.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe System.Boolean isPrivateReservation()
        {
            // The result comes straight from Module1.IsPrivateReservation on the native key, with no managed check
            // added.
            System.Boolean ret = Module1.IsPrivateReservation(_dcmtk.GetTagKey());
            System.GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Checks if the group of the tag represents a valid DICOM group number. Odd group numbers within the
        ///  range from 0x0001 to 0x0007 and the reserved group number 0xffff are invalid, all others are valid.
        /// </summary>
        /// <returns>
        /// returns true iff the group number stored in the tag is a valid DICOM group number.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe System.Boolean hasValidGroup()
        {
            System.UInt16 group = _dcmtk.GetTagKey()->group;
            // A group is invalid only when it is odd and either at most 7 or 0xFFFF. For example,
            // 0x0003 and 0xFFFF are invalid, while 0x0000, 0x0008 and 0x0009 are valid.
            System.Boolean ret = !((group & 1) != 0 && (group <= 7 || group == 65535));
            System.GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Provides a hash value for the tag.
        /// </summary>
        /// <returns>
        /// Returns the hash value of this tag.
        /// </returns>
        public unsafe System.UInt32 hash()
        {
            global::DcmTagKey* native = _dcmtk.GetTagKey();
            System.UInt16 group = native->group;
            System.UInt16 elem = native->element;
            System.GC.KeepAlive(this);
            // The group fills the high 16 bits and the element the low 16 bits, so distinct keys
            // never share a hash. For example, (0x0010,0x0020) gives 0x00100020. The cast before
            // the shift keeps groups at or above 0x8000 unsigned: (0xFFFE,0xE000) gives
            // 0xFFFEE000.
            return (System.UInt32)group << 16 | elem;
        }

        public void Placeholder()
        {
        }




        #region IDisposable implementation---------------------------------------------

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Free any other managed objects here.
                try
                {
                    // The handle is released before _obj. The enclosing finally makes _obj.Dispose
                    // run even when this call throws.
                    _dcmtk.Dispose(); // order is critically important for correct functioning
                }
                finally
                {
                    try
                    {
                        _obj.Dispose();
                    }
                    finally
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Disposes of this DcmTagKey instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off of the finalization queue
            // to prevent finalization code from executing a second time.
            System.GC.SuppressFinalize(this); // docs: http://msdn.microsoft.com/en-us/library/system.gc.suppressfinalize.aspx
            // Prevent this instance from being collected during this call
            System.GC.KeepAlive(this); // docs: http://msdn.microsoft.com/en-us/library/system.gc.keepalive.aspx
        }

        #endregion IDisposable implementation----------------------------------------


    } // End class
} // End namespace

namespace DCMTK.NET._internal {

    /// <summary>
    /// internal structure wrapping DCMTK interaction
    /// </summary>
    internal unsafe class DcmTagKeyHandle : System.IDisposable
    {
        private _i_dcmtk_object_container _obj = null;

        private unsafe global::DcmTagKey* _ptr()
        {
            global::DcmTagKey* ret = (global::DcmTagKey*)_obj.get_obj();
            System.GC.KeepAlive(this);
            return ret;
        }


        /// <summary>
        /// This only clears the reference. After it, GetTagKey and op_Implicit throw
        /// NullReferenceException.
        /// </summary>
        private void _cleanup()
        {
            _obj = null;
        }

        internal DcmTagKeyHandle(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }

        /// <summary>
        /// This returns the same pointer as GetTagKey.
        /// </summary>
        internal unsafe global::DcmTagKey* op_Implicit()
        {
            return _ptr();
        }


        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            _cleanup();
        }

        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
            global::System.GC.KeepAlive(this);
        }

        private unsafe global::DcmTagKey* _ref()
        {
            return _ptr();
        }

        /// <summary>
        /// The container stays null here. set_obj must run before any field access, otherwise _ptr
        /// throws NullReferenceException.
        /// </summary>
        internal DcmTagKeyHandle()
        {
            _obj = null;
        }

        /// <summary>
        /// This replaces the container reference without disposing the previous container.
        /// </summary>
        internal void set_obj(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }




        internal unsafe global::DcmTagKey* GetTagKey()
        {
            return _ptr();
        }

    } // End class
} // End namespace
#endregion Auto-generated classes for DcmTagKey==================================
