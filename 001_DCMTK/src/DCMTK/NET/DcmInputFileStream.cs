using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using vc.cppcli.attributes.c;
using vc.cppcli.attributes.ap;
using std;
using DCMTK.NET._internal;

namespace DCMTK.NET {
  public class DcmInputFileStream : DcmInputStream {
    internal readonly DCMTK.NET._internal.ObjectContainerHolder _dcmtk;
    public void ReserveFileStream() {
    }
    [HandleProcessCorruptedStateExceptions()]protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      if (disposing) {
        try {
        } finally {
          try {
            base.Dispose(true);
          } finally {
            ((IDisposable)_dcmtk).Dispose();
          }
        }
      } else {
        base.Dispose(false);
      }
    }
  }
}
