/*
 * Declares an assembly-level attribute that may be applied more than once. Its constructor takes a
 * name but stores nothing.
 */
#pragma warning disable 1591

namespace vc.cppcli.attributes.aq
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : global::System.Attribute
    {
        public CppInlineNamespaceAttribute(string name) {
        }
    }
}
