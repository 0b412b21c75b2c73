/*
 * Declares two assembly-level attributes with the same name in two namespaces; each may be applied
 * repeatedly, and its constructor accepts a name but does not store it.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using DCMTK.NET;

namespace vc.cppcli.attributes.c {
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]internal class CppInlineNamespaceAttribute : Attribute {
    public CppInlineNamespaceAttribute(string name) {
    }
  }
}
namespace vc.cppcli.attributes.ap {
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]internal class CppInlineNamespaceAttribute : Attribute {
    public CppInlineNamespaceAttribute(string name) {
    }
  }
}
