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
            var u1 = new Uri(basePath);
            var result = new Uri(u1, relPath);
            var r0 = result.LocalPath;
            var r1 = Uri.UnescapeDataString(r0).Replace('/', '\\');
            return r1;
        }

        /// <summary>
        /// Gets the relative path of the file specified by the path specified from the specified base path.
        /// </summary>
        /// <param name="basePath">reference path</param>
        /// <param name="targetPath">target file</param>
        /// <returns>relative path from referencePath to targetFile</returns>
        public static string GetRelativePath(string basePath, string targetPath) {
            var u1 = new Uri(basePath);
            var u2 = new Uri(targetPath);
            var result = u1.MakeRelativeUri(u2).ToString();
            var r0 = result;
            var r1 = Uri.UnescapeDataString(r0).Replace('/', '\\');
            return r1;
        }
    }
}
