using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace DCMTK.NET
{
    /// <summary>Base of the codecs' representation parameters; each subclass holds its own container and handle.</summary>
    public abstract class DcmRepresentationParameter : IDisposable
    {
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
