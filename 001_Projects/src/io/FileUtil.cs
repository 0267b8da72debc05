using System;

namespace lorvoFen.io {
    /// <summary>
    /// External File I/O Utility Class.
    /// </summary>
    public class FileUtil {

        /// <summary>
        /// Get the absolute path of the file specified as a relative path from a base path configuration file.
        /// </summary>
        /// <param name="relPath">relative path of the file,specified from basePath</param>
        /// <param name="basePath">Base path configuration file path</param>
        /// <returns>Absolute Path</returns>
        public static string GetAbsolutePath(string relPath, string basePath) {
            // basePath must be absolute. Relative parts resolve against its folder: base
            // C:/a/b.xml with ../c.txt gives C:\a\c.txt.
            var baseUri = new Uri(basePath);
            var result = new Uri(baseUri, relPath);
            // Escapes such as %20 are decoded, and separators become backslashes.
            return Uri.UnescapeDataString(result.LocalPath).Replace('/', '\\');
        }

        /// <summary>
        /// Gets the relative path of the file specified by the path specified from the specified base path.
        /// </summary>
        /// <param name="basePath">reference path</param>
        /// <param name="targetPath">target file</param>
        /// <returns>relative path from referencePath to targetFile</returns>
        public static string GetRelativePath(string basePath, string targetPath) {
            var baseUri = new Uri(basePath);
            var targetUri = new Uri(targetPath);
            // A base ending in a file name makes the result relative to that file's folder. The
            // URI form's escapes and forward slashes are undone below.
            var result = baseUri.MakeRelativeUri(targetUri).ToString();
            return Uri.UnescapeDataString(result).Replace('/', '\\');
        }
    }
}
