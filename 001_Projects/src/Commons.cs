using System;

namespace lorvoFen {
    /// <summary>
    /// Generic-Utilty class.
    /// </summary>
    public static class Commons {

        /// <summary>
        /// This method create the absolute resource uri-object to the given resource path.
        /// </summary>
        /// <param name="AssemblyName">The assembly name of the resource path.</param>
        /// <param name="ResourcePath">The resource path, it should start with "/".</param>
        /// <returns>Absolute resource uri-object.</returns>
        public static Uri GetAbsoluteResourceUri(string AssemblyName, string ResourcePath) {
            return new Uri("pack://application:,,,/" + AssemblyName + ";component" + ResourcePath, UriKind.Absolute);
        }
    }
}        
