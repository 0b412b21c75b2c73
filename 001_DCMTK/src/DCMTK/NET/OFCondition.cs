#region Auto-generated classes for OFCondition====================================

namespace DCMTK.NET {
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using DCMTK.NET._internal;

    /// <summary>
    /// Holds two disposables: _dcmtk, which yields the native OFCondition pointer, and _obj. Both
    /// are released together in Dispose(bool).
    /// </summary>
    public class OFCondition : IDisposable
    {
        private protected readonly ConditionObject _obj;
        internal readonly OFConditionHandle _dcmtk;

        /// <summary>
        /// Takes over a condition that a native call returned.
        /// </summary>
        internal unsafe OFCondition(global::OFCondition* condition)
        {
            _obj = new ConditionObject();
            _obj.pObj = condition;
            _dcmtk = new OFConditionHandle(_obj);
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
        /// Disposes of this OFCondition instance.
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
    internal unsafe class OFConditionHandle : System.IDisposable
    {
        private _i_dcmtk_object_container _obj = null;

        /// <summary>
        /// This only drops the container reference. Any later call that reaches _ptr throws
        /// NullReferenceException rather than reading through a stale container.
        /// </summary>
        private void _cleanup()
        {
            _obj = null;
        }

        internal OFConditionHandle(_i_dcmtk_object_container obj)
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

        private unsafe global::OFCondition* _ptr()
        {
            global::OFCondition* ret = (global::OFCondition*)_obj.get_obj();
            // Keeps the handle reachable until the pointer has been read out of the container.
            System.GC.KeepAlive(this);
            return ret;
        }

        private unsafe global::OFCondition* _ref()
        {
            return _ptr();
        }



        /// <summary>
        /// Each call re-reads the pointer from the container, so after Dispose this throws instead
        /// of returning the old pointer.
        /// </summary>
        internal unsafe global::OFCondition* GetCondition()
        {
            return _ptr();
        }

    } // End class
} // End namespace
#endregion Auto-generated classes for OFCondition=================================
