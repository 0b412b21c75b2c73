/*
 * Wraps native dictionary-entry, hash-dictionary, iterator, data-dictionary and input-stream
 * objects in disposable managed classes. Each public class keeps an object container and a typed
 * handle from the _internal namespace, and the handle's _ptr() casts the container's get_obj()
 * result to the native type. Constructors allocate a raw block with Module1.@new and run a Module1
 * constructor on it, freeing the block if that throws. They then store the pointer in the
 * container and attach the container through set_obj, which must happen before any getter runs.
 * Getters either read native fields at fixed byte offsets or call Module1 functions, and then call
 * GC.KeepAlive(this) so the wrapper outlives the raw pointer use.
 */
using HANDLE = System.IntPtr;
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using System.Runtime.InteropServices.ComTypes;
using System.Runtime.ExceptionServices;
#pragma warning disable 1591
namespace DCMTK.NET._internal
{
    /// <summary>
    /// Enters the monitor of the given object when constructed and exits it in Dispose(true), so a
    /// using block around a Lock holds that monitor for the block's scope; Dispose(false) releases
    /// nothing.
    /// </summary>
    internal class Lock : IDisposable
    {
        private object Obj;
        public Lock(object ObjRef)
        {
            Obj = ObjRef;
            // Monitor.Enter blocks until the monitor is free and is re-entrant on the same thread,
            // so Dispose must run on the thread that built the Lock, because Monitor.Exit throws
            // SynchronizationLockException on any other thread.
            Monitor.Enter(Obj);
            GC.KeepAlive(this);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Monitor.Exit(Obj);
                GC.KeepAlive(this);
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}

namespace DCMTK.NET
{
    /// <summary>
    /// The native entry pointer lands in the inherited _obj container typed as a DcmTagKey pointer,
    /// and the same container is attached to _dcmtk. The base tag-key code and this class's getters
    /// therefore read one shared native object.
    /// </summary>
    public class DcmDictEntry : DcmTagKey
    {
        /// <summary>
        /// Typed view of the entry, used by the getters to reach the entry's own fields beyond the
        /// tag-key part.
        /// </summary>
        internal readonly _internal.DcmDictEntryHandle _dcmtk;
        public DcmDictEntry(ushort g, ushort e, DcmVR vr, string name, string standardVersion, string privateCreator) : base()
        {
            _dcmtk = new _internal.DcmDictEntryHandle();
            InitObj(g, e, vr, name, standardVersion, privateCreator);
        }
        private unsafe void InitObj(ushort g, ushort e, DcmVR vr, string name, string standardVersion, string privateCreator)
        {
            // The native constructor copies the three strings, so the temporary ANSI copies are
            // freed again here.
            var allocated = (global::DcmDictEntry*)Module1.@new(56u);
            bool constructed = false;
            global::DcmDictEntry* result = null;
            // Marshal.StringToHGlobalAnsi returns a zero pointer for a null string, so a null
            // argument reaches the native constructor as a null character pointer.
            var strings = new[] { Marshal.StringToHGlobalAnsi(name), Marshal.StringToHGlobalAnsi(standardVersion), Marshal.StringToHGlobalAnsi(privateCreator) };
            try
            {
                if (allocated != null)
                {
                    result = Module1.ConstructDictEntry(allocated, g, e, vr._dcmtk.GetVR(), (sbyte*)strings[0], (sbyte*)strings[1], (sbyte*)strings[2]);
                }
                // Reached only when ConstructDictEntry returns normally; an exception skips it, so
                // the finally block knows to release the raw block.
                constructed = true;
            }
            finally
            {
                // Marshal.FreeHGlobal ignores a zero pointer, so null input strings need no
                // special case here.
                foreach (var s in strings)
                    Marshal.FreeHGlobal(s);
                if (!constructed)
                {
                    // Releases the 56-byte block after a failed construction, and the exception
                    // then propagates to the caller with nothing stored in _obj.
                    Module1.delete((void*)allocated, 56u);
                }
            }
            // Stored as the base tag-key pointer type; DictEntryPointer later casts the same
            // address back to the entry type.
            _obj.pObj = (global::DcmTagKey*)result;
            _dcmtk.set_obj(_obj);
            // Keeps vr reachable until after the native constructor has read its VR value.
            GC.KeepAlive(vr);
            GC.KeepAlive(this);
        }
        public unsafe DcmEVR getEVR()
        {
            // Reads a 32-bit enum value at byte offset 16 of the native entry and casts it
            // straight to DcmEVR, with no range check.
            DcmEVR ret = (DcmEVR)(*(int*)((nint)_dcmtk.DictEntryPointer() + 16));
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe string getStandardVersion()
        {
            // Dereferences the char pointer at offset 32; Marshal.PtrToStringAnsi returns null
            // when that pointer is zero.
            string ret = Marshal.PtrToStringAnsi((nint)(*(sbyte**)((nint)_dcmtk.DictEntryPointer() + 32)));
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe string getTagName()
        {
            // The tag-name pointer sits at offset 20, between the EVR slot at 16 and the
            // standard-version pointer at 32.
            string ret = Marshal.PtrToStringAnsi((nint)(*(sbyte**)((nint)_dcmtk.DictEntryPointer() + 20)));
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe string getPrivateCreator()
        {
            // Offset 48 falls inside the 56-byte allocation made in InitObj.
            string ret = Marshal.PtrToStringAnsi((nint)(*(sbyte**)((nint)_dcmtk.DictEntryPointer() + 48)));
            GC.KeepAlive(this);
            return ret;
        }
        public void NoOpDictEntry()
        {
        }
        /// <summary>
        /// With disposing true, the base is disposed first and this class's handle is disposed in
        /// the finally block, so the handle is released even if the base throws; with false, only
        /// the base is told.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    (_dcmtk as IDisposable)?.Dispose();
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    
    }
}


namespace DCMTK.NET
{
    /// <summary>
    /// Manages a native hash dictionary in a 20-byte block and exposes its count, clear and insert
    /// through Module1 calls and a direct field read.
    /// </summary>
    public class DcmHashDict : IDisposable
    {
        /// <summary>
        /// Container holding the native pointer; _dcmtk reads it through set_obj, so both refer to
        /// one object.
        /// </summary>
        private protected readonly _internal.HashDictHandle _obj;
        internal readonly _internal.DcmHashDictHandle _dcmtk;
        public DcmHashDict(int hashTabLen)
        {
            _obj = new _internal.HashDictHandle();
            _dcmtk = new _internal.DcmHashDictHandle();
            InitObj(hashTabLen);
        }
        private unsafe void InitObj(int hashTabLen)
        {
            // The 20-byte block holds five 32-bit slots, all zeroed before ConstructHashDict runs.
            // size() later reads the fifth slot at offset 16.
            var allocated = (global::DcmHashDict*)Module1.@new(20u);
            bool constructed = false;
            global::DcmHashDict* result = null;
            try
            {
                if (allocated != null)
                {
                    ((int*)allocated)[0] = 0;
                    ((int*)allocated)[1] = 0;
                    ((int*)allocated)[2] = 0;
                    ((int*)allocated)[3] = 0;
                    ((int*)allocated)[4] = 0;
                    Module1.ConstructHashDict(allocated, hashTabLen);
                    // Assigned only after construction succeeds, so a half-built block is never
                    // published.
                    result = allocated;
                }

                // This is reached only when ConstructHashDict returns normally. If it throws, the
                // flag stays false and the finally frees the raw block.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    // Frees the 20-byte block when ConstructHashDict threw; the exception still
                    // propagates.
                    Module1.delete((void*)allocated, 20u);
                }
            }

            // _obj is filled before set_obj, so the handle sees the finished pointer from its
            // first use.
            _obj.pObj = result;
            _dcmtk.set_obj(_obj);
            GC.KeepAlive(this);
        }
        public unsafe int size()
        {
            // Reads the int at offset 16 directly, with no native call, so the value is whatever
            // the native code last stored in that slot.
            int ret = *(int*)((nint)_dcmtk.HashDictPointer() + 16);
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe void clear()
        {
            // Delegates the clearing to native code; the managed wrapper holds no entries of its
            // own.
            Module1.ClearHashDict(_dcmtk.HashDictPointer());
            GC.KeepAlive(this);
        }
        public unsafe void put(DcmDictEntry e)
        {
            // Passes the entry's native pointer, obtained through its handle's op_Implicit, to
            // native insertion; only this dictionary, not e, is kept alive across the call.
            Module1.AddHashDictEntry(_dcmtk.HashDictPointer(), e._dcmtk.op_Implicit());
            GC.KeepAlive(this);
        }
        public void NoOpHashDict()
        {
        }
        /// <summary>
        /// Disposes the typed handle first and the container in a finally block; the shown handle
        /// Dispose only drops its container reference.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    (_dcmtk as IDisposable)?.Dispose();
                }
                finally
                {
                    (_obj as IDisposable)?.Dispose();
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
}


namespace DCMTK.NET
{
    /// <summary>
    /// Wraps a native iterator over a hash dictionary in a 16-byte block, positioned at the start
    /// or end by atEnd, with comparison and advance operators.
    /// </summary>
    public class DcmHashDictIterator : IDisposable
    {
        private protected readonly _internal.HashDictIteratorHandle _obj;
        internal readonly _internal.DcmHashDictIteratorHandle _dcmtk;
        public DcmHashDictIterator(DcmHashDict d, [MarshalAs(UnmanagedType.U1)] bool atEnd)
        {
            _obj = new _internal.HashDictIteratorHandle();
            _dcmtk = new _internal.DcmHashDictIteratorHandle();
            InitObj(d, atEnd);
        }
        private unsafe void InitObj(DcmHashDict d, [MarshalAs(UnmanagedType.U1)] bool atEnd)
        {
            var allocated = (global::DcmHashDictIterator*)Module1.@new(16u);
            bool constructed = false;
            global::DcmHashDictIterator* result = null;

            try
            {
                if (allocated != null)
                {
                    // Takes the dictionary pointer before the block is zeroed; d must be non-null
                    // and already constructed.
                    global::DcmHashDict* hashDict = d._dcmtk.op_Implicit();
                    ((int*)allocated)[0] = 0;
                    ((int*)allocated)[1] = 0;
                    ((sbyte*)allocated)[8] = 0;
                    ((int*)allocated)[3] = 0;
                    // Runs on the zeroed block: ints at byte offsets 0, 4 and 12 and the byte at
                    // offset 8 are all 0 beforehand.
                    Module1.InitHashDictIterator(allocated, hashDict, atEnd);
                    result = allocated;
                }

                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete((void*)allocated, 16u);
                }
            }

            _obj.pObj = result;
            _dcmtk.set_obj(_obj);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Treats two iterators as equal when the ints at byte offsets 4 and 12 match, whatever the
        /// other fields hold. Both operands are dereferenced, so comparing against null throws
        /// NullReferenceException instead of returning false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool operator==(DcmHashDictIterator x, DcmHashDictIterator y)
        {
            bool ret;
            global::DcmHashDictIterator* yIterator = y._dcmtk.op_Implicit();
            global::DcmHashDictIterator* xIterator = x._dcmtk.op_Implicit();
            if (((int*)xIterator)[1] == ((int*)yIterator)[1] &&
                ((int*)xIterator)[3] ==
                ((int*)yIterator)[3])
            {
                ret = true;
            }
            else
                ret = false;

            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool op_Equality(DcmHashDictIterator x)
        {
            bool ret;
            global::DcmHashDictIterator* otherIterator = x._dcmtk.IteratorPointer();
            global::DcmHashDictIterator* thisIterator = _dcmtk.IteratorPointer();
            if (((int*)thisIterator)[1] == ((int*)otherIterator)[1] &&
                ((int*)thisIterator)[3] ==
                ((int*)otherIterator)[3])
            {
                ret = true;
            }
            else
                ret = false;

            GC.KeepAlive(this);
            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool operator!=(DcmHashDictIterator x, DcmHashDictIterator y)
        {
            bool ret = Module1.HashDictIteratorsDiffer(x._dcmtk.op_Implicit(), y._dcmtk.op_Implicit());

            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool op_Inequality(DcmHashDictIterator x)
        {
            bool ret = Module1.HashDictIteratorsDiffer(_dcmtk.IteratorPointer(), x._dcmtk.IteratorPointer());
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Advances the native iterator in place and returns the same object. For a reference type,
        /// C# postfix yields the original reference, which is already advanced, so x++ and ++x both
        /// give the moved iterator.
        /// </summary>
        public static unsafe DcmHashDictIterator operator++(DcmHashDictIterator x)
        {
            Module1.AdvanceHashDictIterator(x._dcmtk.IteratorPointer());
            return x;
        }
        public void NoOpIterator()
        {
        }
        /// <summary>
        /// Same handle-then-container order as the other wrappers; neither step calls a native
        /// destructor in the shown handles.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    (_dcmtk as IDisposable)?.Dispose();
                }
                finally
                {
                    (_obj as IDisposable)?.Dispose();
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
}


namespace DCMTK.NET._internal
{
    /// <summary>
    /// Typed accessor that casts the container's pointer to a native tag; it never owns or frees
    /// the native object.
    /// </summary>
    internal class NativeTagHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        /// <summary>
        /// Throws NullReferenceException if called before set_obj or after Dispose, because _obj is
        /// then null.
        /// </summary>
        private unsafe global::DcmTag* _ptr()
        {
            var ret = (global::DcmTag*)_obj.get_obj();
            GC.KeepAlive(this);
            return ret;
        }

        private void _cleanup()
        {
            _obj = null;
        }

        internal NativeTagHandle()
        {
            _obj = null;
        }
        internal void set_obj(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        /// <summary>
        /// Both branches only drop the container reference, so disposing twice is harmless here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                _obj = null;
                
            }
            else
            {
                _obj = null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        internal unsafe global::DcmTag* op_Implicit()
        {
            var ret = _ptr();
            return ret;
        }
    }
    /// <summary>
    /// Typed view of a native dictionary entry; op_Implicit and DictEntryPointer both return the
    /// same _ptr() result.
    /// </summary>
    internal class DcmDictEntryHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        private unsafe global::DcmDictEntry* _ptr()
        {
            var ret = (global::DcmDictEntry*)_obj.get_obj();
            GC.KeepAlive(this);
            return ret;
        }

        private void _cleanup()
        {
            _obj = null;
        }
        internal DcmDictEntryHandle()
        {
            _obj = null;
        }
        internal void set_obj(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        internal unsafe global::DcmDictEntry* op_Implicit()
        {
            var ret = _ptr();
            return ret;
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                _obj = null;
                
            }
            else
            {
                _obj = null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        private unsafe global::DcmDictEntry* _ref()
        {
            return _ptr();
        }
        internal unsafe global::DcmDictEntry* DictEntryPointer()
        {
            return _ptr();
        }
    }
    /// <summary>
    /// Typed view of a native hash dictionary; HashDictPointer and op_Implicit return the same
    /// pointer, and _obj must be set first.
    /// </summary>
    internal class DcmHashDictHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        private unsafe global::DcmHashDict* _ptr()
        {
            var ret = (global::DcmHashDict*)_obj.get_obj();
            GC.KeepAlive(this);
            return ret;
        }

        private void _cleanup()
        {
            _obj = null;
        }
        /// <summary>
        /// Releases only the managed reference; the native dictionary memory is not touched here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                _obj = null;
                
            }
            else
            {
                _obj = null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        private unsafe global::DcmHashDict* _ref()
        {
            return _ptr();
        }
        internal DcmHashDictHandle()
        {
            _obj = null;
        }
        internal void set_obj(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        internal unsafe global::DcmHashDict* op_Implicit()
        {
            var ret = _ptr();
            return ret;
        }
        internal unsafe global::DcmHashDict* HashDictPointer()
        {
            return _ptr();
        }
    }
    /// <summary>
    /// Typed view of a native hash-dictionary iterator; it can take its container in the
    /// constructor or later through set_obj.
    /// </summary>
    internal class DcmHashDictIteratorHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        private unsafe global::DcmHashDictIterator* _ptr()
        {
            var ret = (global::DcmHashDictIterator*)_obj.get_obj();
            GC.KeepAlive(this);
            return ret;
        }

        private void _cleanup()
        {
            _obj = null;
        }
        internal DcmHashDictIteratorHandle(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                _obj = null;
                
            }
            else
            {
                _obj = null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        private unsafe global::DcmHashDictIterator* _ref()
        {
            return _ptr();
        }
        internal DcmHashDictIteratorHandle()
        {
            _obj = null;
        }
        internal void set_obj(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        internal unsafe global::DcmHashDictIterator* op_Implicit()
        {
            var ret = _ptr();
            return ret;
        }
        internal unsafe global::DcmHashDictIterator* IteratorPointer()
        {
            return _ptr();
        }
    }
    /// <summary>
    /// Typed view of the native data dictionary read by DcmDataDictionary; DataDictPointer is its
    /// only non-private accessor.
    /// </summary>
    internal class DcmDataDictionaryHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        private unsafe global::DcmDataDictionary* _ptr()
        {
            var ret = (global::DcmDataDictionary*)_obj.get_obj();
            GC.KeepAlive(this);
            return ret;
        }

        private unsafe global::DcmDataDictionary* _ref()
        {
            return _ptr();
        }
        private void _cleanup()
        {
            _obj = null;
        }
        internal DcmDataDictionaryHandle(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        internal DcmDataDictionaryHandle()
        {
            _obj = null;
        }

        internal void set_obj(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        internal unsafe global::DcmDataDictionary* DataDictPointer()
        {
            return _ptr();
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                _obj = null;
                
            }
            else
            {
                _obj = null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
    /// <summary>
    /// Typed view of a native input stream; the container can be supplied only through the
    /// constructor, as there is no set_obj.
    /// </summary>
    internal class DcmInputStreamHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        private unsafe global::DcmInputStream* _ptr()
        {
            var ret = (global::DcmInputStream*)_obj.get_obj();
            GC.KeepAlive(this);
            return ret;
        }

        private unsafe global::DcmInputStream* _ref()
        {
            return _ptr();
        }
        private void _cleanup()
        {
            _obj = null;
        }
        internal DcmInputStreamHandle(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        internal unsafe global::DcmInputStream* InputStreamPointer()
        {
            return _ptr();
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                _obj = null;
                
            }
            else
            {
                _obj = null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        internal unsafe global::DcmInputStream* op_Implicit()
        {
            var ret = _ptr();
            return ret;
        }
    }
    /// <summary>
    /// Typed view of a native buffer stream; it starts empty, and BufferStreamPointer needs set_obj
    /// to have been called.
    /// </summary>
    internal class DcmInputBufferStreamHandle : IDisposable
    {
        private _i_dcmtk_object_container _obj;
        private unsafe global::DcmInputBufferStream* _ptr()
        {
            var ret = (global::DcmInputBufferStream*)_obj.get_obj();
            GC.KeepAlive(this);
            return ret;
        }

        private unsafe global::DcmInputBufferStream* _ref()
        {
            return _ptr();
        }
        private void _cleanup()
        {
            _obj = null;
        }
        internal DcmInputBufferStreamHandle()
        {
            _obj = null;
        }
        internal void set_obj(_i_dcmtk_object_container obj)
        {
            _obj = obj;
        }
        internal unsafe global::DcmInputBufferStream* BufferStreamPointer()
        {
            return _ptr();
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                _obj = null;
                
            }
            else
            {
                _obj = null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}

namespace DCMTK.NET
{
    public partial class DcmDataDictionary : IDisposable
    {
        /// <summary>
        /// Container for the native data-dictionary pointer, shared with _dcmtk through set_obj.
        /// </summary>
        private protected readonly _internal.DataDictionaryHandle _obj;
        internal readonly _internal.DcmDataDictionaryHandle _dcmtk;
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool isDictionaryLoaded()
        {
            // The loaded flag is the single byte at offset 36; any non-zero value counts as true.
            bool ret = *(byte*)((nint)_dcmtk.DataDictPointer() + 36) != 0;
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe int numberOfNormalTagEntries()
        {
            // Normal-entry count at offset 16, the same slot numberOfEntries reads as index 4.
            int ret = *(int*)((nint)_dcmtk.DataDictPointer() + 16);
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe int numberOfRepeatingTagEntries()
        {
            // Repeating-entry count at offset 28, index 7 as an int array.
            int ret = *(int*)((nint)_dcmtk.DataDictPointer() + 28);
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe int numberOfEntries()
        {
            var dictionary = _dcmtk.DataDictPointer();
            // Computes repeating minus skeleton plus normal counts from int slots 7, 8 and 4. For
            // example, 10 normal, 5 repeating and 2 skeleton entries give 5 - 2 + 10 = 13.
            int ret = ((int*)dictionary)[7] - ((int*)dictionary)[8] + ((int*)dictionary)[4];
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe int numberOfSkeletonEntries()
        {
            // Skeleton count at offset 32, which numberOfEntries subtracts.
            int ret = *(int*)((nint)_dcmtk.DataDictPointer() + 32);
            GC.KeepAlive(this);
            return ret;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool reloadDictionaries([MarshalAs(UnmanagedType.U1)] bool loadBuiltin,
            [MarshalAs(UnmanagedType.U1)] bool loadExternal)
        {
            // Both flags go straight to native code, which decides what is reloaded; its success
            // result is returned unchanged.
            bool ret = Module1.ReloadDictionaries(_dcmtk.DataDictPointer(), loadBuiltin, loadExternal);
            GC.KeepAlive(this);
            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
       
        public bool loadDictionary(string fileName)
        {
            // Forwards to the two-argument overload of loadDictionary with true as the second
            // argument.
            return (loadDictionary(fileName, true));
        }
        public unsafe void clear()
        {
            Module1.ClearDictionary(_dcmtk.DataDictPointer());
            GC.KeepAlive(this);
        }
       
        public unsafe void addEntry(DcmDictEntry entry)
        {
            // Hands the entry's native pointer to the native dictionary; entry must already be
            // constructed.
            Module1.AddDictEntry(_dcmtk.DataDictPointer(), entry._dcmtk.op_Implicit());
            GC.KeepAlive(this);
        }
        public void NoOpDataDictionary()
        {
        }
        /// <summary>
        /// Disposes the typed handle, then the container in a finally block, so the container is
        /// released even if the first step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    (_dcmtk as IDisposable)?.Dispose();
                }
                finally
                {
                    (_obj as IDisposable)?.Dispose();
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
}


namespace DCMTK.NET
{
    /// <summary>
    /// Abstract base for input-stream wrappers; its constructor builds both the container and the
    /// typed handle, so subclasses start with them in place.
    /// </summary>
    public abstract class DcmInputStream : IDisposable
    {
        private protected readonly _internal.InputStreamHandle _obj;
        internal readonly _internal.DcmInputStreamHandle _dcmtk;

        private protected unsafe DcmInputStream()
        {
            // Passes null to the container constructor; the resulting container is handed straight
            // to the typed handle, so both share it.
            _obj = new _internal.InputStreamHandle(null);
            _dcmtk = new _internal.DcmInputStreamHandle(_obj);
        }

        public void NoOpInputStream()
        {
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    (_dcmtk as IDisposable)?.Dispose();
                }
                finally
                {
                    (_obj as IDisposable)?.Dispose();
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
}


namespace DCMTK.NET
{
    /// <summary>
    /// Declares its own _dcmtk of the buffer-stream handle type, which hides the base field of the
    /// same name; code in this class sees the buffer handle and the base class sees its own.
    /// </summary>
    public class DcmInputBufferStream : DcmInputStream
    {
        internal readonly _internal.DcmInputBufferStreamHandle _dcmtk;
        public void NoOpBufferStream()
        {
        }
        /// <summary>
        /// Disposes the base first, then this class's handle in a finally block; with disposing
        /// false only the base is notified.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    (_dcmtk as IDisposable)?.Dispose();
                }
            }
            else
            {
                base.Dispose(false);
            }
        }


       
    }
}

        
#pragma warning restore 1591
