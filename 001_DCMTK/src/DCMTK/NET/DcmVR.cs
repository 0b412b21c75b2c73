#region Auto-generated classes for DcmVR==========================================

namespace DCMTK.NET {
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using DCMTK.NET._internal;

    /// <summary>
    /// Holds two disposables: _dcmtk, which yields the native DcmVR pointer, and _obj.
    /// Dispose(bool) releases the handle first.
    /// </summary>
    public class DcmVR : IDisposable
    {
        private protected readonly VRObject _obj;
        internal readonly DcmVRHandle _dcmtk;

        public DcmVR(DcmEVR evr)
        {
            _obj = new VRObject();
            _dcmtk = new DcmVRHandle(_obj);
            InitObj(evr);
        }

        /// <summary>
        /// The native VR is constructed by setting its enumerated value.
        /// </summary>
        private unsafe void InitObj(DcmEVR evr)
        {
            global::DcmVR* allocated = (global::DcmVR*)Module1.@new(4u);
            bool constructed = false;
            try
            {
                if (allocated != null)
                {
                    Module1.SetVRType(allocated, (global::DcmEVR)(evr));
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(allocated, 4u);
                }
            }
            _obj.pObj = allocated;
            System.GC.KeepAlive(this);
        }


        /// <summary>
        /// sets the value representation from the given enumerated value
        /// </summary>
        public unsafe void setVR(DcmEVR evr)
        {
            // The managed DcmEVR is converted by numeric value. Its members must keep the same
            // numbers as the native enumeration, or a different VR is set.
            Module1.SetVRType(_dcmtk.GetVR(), (global::DcmEVR)(evr));
            // Keeps this instance, and with it the handle, reachable until the native call
            // returns.
            System.GC.KeepAlive(this);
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
                    // The handle goes first. The finally still runs _obj.Dispose if this throws.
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
        /// Disposes of this DcmVR instance.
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
    internal unsafe class DcmVRHandle : System.IDisposable
    {
        private _i_dcmtk_object_container _obj = null;

        /// <summary>
        /// This only clears the reference. Later calls to GetVR throw NullReferenceException.
        /// </summary>
        private void _cleanup()
        {
            _obj = null;
        }

        internal DcmVRHandle(_i_dcmtk_object_container obj)
        {
            _obj = obj;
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

        private unsafe global::DcmVR* _ptr()
        {
            global::DcmVR* ret = (global::DcmVR*)_obj.get_obj();
            System.GC.KeepAlive(this);
            return ret;
        }

        private unsafe global::DcmVR* _ref()
        {
            return _ptr();
        }

        /// <summary>
        /// The container stays null here. set_obj must run before GetVR, otherwise _ptr throws
        /// NullReferenceException.
        /// </summary>
        internal DcmVRHandle()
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



        /// <summary>
        /// The pointer is re-read on every call, so it follows any container set later through
        /// set_obj.
        /// </summary>
        internal unsafe global::DcmVR* GetVR()
        {
            return _ptr();
        }

    } // End class
} // End namespace
#endregion Auto-generated classes for DcmVR=======================================
