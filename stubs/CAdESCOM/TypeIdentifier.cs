// Stand-in for CryptoPro's CAdESCOM/CAPICOM COM objects: there is no type library here, this
// assembly takes its place.
// The interop declarations carry [TypeIdentifier], which marks a type embedded from a type library;
// such types are hidden from other assemblies and would have to be matched to the library's own.
// Here the declarations are the library's types themselves, so inside their namespaces the name
// TypeIdentifier means this attribute, which marks nothing, and torbetra can use them.
using System;

namespace CAPICOM
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}

namespace CAdESCOM
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}
