/*
 * Copies a resource embedded in an assembly to a temporary file, so code that reads files can use
 * it, and deletes such files afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ixvatro.Utility
{
    /// <summary>
    /// Moves embedded resources to and from temporary files.
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>
        /// Writes the resource named prefix + "." + resourceName (or resourceName alone when the
        /// prefix is empty) to a new file in the temporary folder that keeps the resource's file
        /// name, and returns the file's path.
        /// </summary>
        public static string LoadResourceToTempFile(Assembly assembly, string resourcePrefix, string resourceName)
        {
            string fullName = string.IsNullOrEmpty(resourcePrefix) ? resourceName : resourcePrefix + "." + resourceName;
            using (Stream stream = assembly.GetManifestResourceStream(fullName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("The assembly holds no resource of this name.", fullName);
                }

                string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, resourceName);
                using (FileStream file = File.Create(path))
                {
                    stream.CopyTo(file);
                }

                return path;
            }
        }

        /// <summary>
        /// Deletes a file made by LoadResourceToTempFile, and its folder once empty; a missing
        /// file is ignored.
        /// </summary>
        public static void CleanTempFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            string folder = Path.GetDirectoryName(path);
            if (folder != null && Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
            {
                Directory.Delete(folder);
            }
        }
    }
}
