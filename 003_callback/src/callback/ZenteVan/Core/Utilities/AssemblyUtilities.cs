using System;
using System.Reflection;

namespace callback.ZenteVan.Core.Utilities
{
    public static class AssemblyUtilities
    {
        /// <summary>
        /// Gets the informational version of the assembly, or its version when it has none.
        /// </summary>
        public static string GetInformationalVersion(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetName().Version?.ToString();
        }
    }
}
