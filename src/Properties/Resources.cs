/*
 * Reads the LanleTro icon from the assembly's embedded resources.
 */
namespace MelvaRa.Properties
{
    using System.Drawing;

    /// <summary>Ресурсы, встроенные в сборку</summary>
    internal static class Resources
    {
        /// <summary>Иконка LanleTro</summary>
        internal static Icon LanleTro
        {
            get
            {
                // A new Icon is created on every read of the property.
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("MelvaRa.Properties.LanleTro.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
