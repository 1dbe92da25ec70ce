namespace Microsoft.CodeAnalysis
{
    using System;

    /// <summary>
    /// Indicates that the attributed type is exported from an assembly and should not be exported from any consuming compilation.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
