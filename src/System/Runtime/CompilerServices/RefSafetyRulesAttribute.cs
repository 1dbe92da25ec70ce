namespace System.Runtime.CompilerServices
{
    using System;

    /// <summary>
    /// Indicates the version of the ref safety rules used when the module was compiled.
    /// </summary>
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Version of the ref safety rules.
        /// </summary>
        public readonly int Version;

        /// <summary>Initializes a new instance of the <see cref="RefSafetyRulesAttribute"/> class.</summary>
        /// <param name="version">Version of the ref safety rules.</param>
        public RefSafetyRulesAttribute(int version)
        {
            // The version is kept as given, with no range check.
            this.Version = version;
        }
    }
}
