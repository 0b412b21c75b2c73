using System;
using System.Runtime.InteropServices;

namespace DCMTK.NET
{
    public partial class DcmDataDictionary
    {
        public DcmDataDictionary([MarshalAs(UnmanagedType.U1)] bool loadBuiltin, [MarshalAs(UnmanagedType.U1)] bool loadExternal)
        {
            _obj = new _internal.DataDictionaryHandle();
            _dcmtk = new _internal.DcmDataDictionaryHandle(_obj);
            InitObj(loadBuiltin, loadExternal);
        }

        /// <summary>
        /// The 40-byte block is zeroed by the allocator; constructing it loads the dictionaries asked for.
        /// </summary>
        private unsafe void InitObj(bool loadBuiltin, bool loadExternal)
        {
            var allocated = (global::DcmDataDictionary*)Module1.@new(40u);
            bool constructed = false;
            try
            {
                if (allocated != null)
                {
                    Module1.ReloadDictionaries(allocated, loadBuiltin, loadExternal);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete((void*)allocated, 40u);
                }
            }
            _obj.pObj = allocated;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reads a dictionary text file into this dictionary. A missing file is an error only
        /// when errorIfAbsent is set; a bad line is always one, and the good lines stay loaded.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool loadDictionary(string fileName, [MarshalAs(UnmanagedType.U1)] bool errorIfAbsent)
        {
            IntPtr name = Marshal.StringToHGlobalAnsi(fileName);
            try
            {
                bool ret = Module1.ReadDictionaryFile(_dcmtk.DataDictPointer(), (sbyte*)name, errorIfAbsent);
                GC.KeepAlive(this);
                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(name);
            }
        }
    }
}
