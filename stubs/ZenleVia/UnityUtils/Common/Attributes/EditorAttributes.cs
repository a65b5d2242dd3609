// Stand-in for ZenleVia.UnityUtils.Common.Attributes (maker's Unity utilities): editor-only inspector markers; no effect at run time.
using System;

namespace ZenleVia.UnityUtils.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class InlineInspectorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class InfoBoxAttribute : Attribute
    {
        public InfoBoxAttribute(string message) { }
    }

    /// <summary>Shows a type picker over the subclasses of baseType for a string field holding a type name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TypeSelectorAttribute : Attribute
    {
        public TypeSelectorAttribute(Type baseType, bool allowAbstract) { }
    }
}
