/*
 * Where the program's own files are: the folder the tool's assemblies were loaded from, and paths
 * under it.
 */
using System;
using System.IO;

namespace Ixvatro.Utility.Files
{
    /// <summary>
    /// Paths inside the tool's installation folder.
    /// </summary>
    public static class PathManager
    {
        /// <summary>
        /// The tool's folder: the base folder of the running application domain.
        /// </summary>
        private static string ToolPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The full path of subpath under the tool's folder; an empty subpath gives the folder.
        /// </summary>
        public static string GetToolSubpath(string subpath)
        {
            return Path.GetFullPath(Path.Combine(ToolPath, subpath ?? string.Empty));
        }
    }
}
