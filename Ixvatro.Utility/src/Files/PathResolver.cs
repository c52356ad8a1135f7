/*
 * Finds the files, assemblies, resources and types that settings and scripts name, where a name may
 * be absolute, relative to the file that names it, relative to an assembly's folder, or relative
 * to the current folder. What cannot be found is reported as an error to the given reporter, when
 * there is one, under the name of the phase that asked, and gives null (or, for a path, the name
 * as it was given).
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixvatro.Utility.Validation;

namespace Ixvatro.Utility.Files
{
    /// <summary>
    /// Resolves names of files, assemblies, resources and types.
    /// </summary>
    public static class PathResolver
    {
        /// <summary>
        /// The full path of the first existing file among: path itself when absolute, path under
        /// basePath, path under the folder of referenceAssembly, and path under the current
        /// folder. When none exists the error is reported and path is returned unchanged.
        /// </summary>
        public static string GetAmbiguousFilePath(string phaseName, string basePath, Assembly referenceAssembly, string path, IReporter reporter)
        {
            string found = FindFile(basePath, referenceAssembly, path, true);
            if (found != null)
            {
                return found;
            }

            Report(reporter, path, string.Format(CultureInfo.InvariantCulture, "{0}: could not find the file '{1}'.", phaseName, path));
            return path;
        }

        /// <summary>
        /// The text of the file GetAmbiguousFilePath finds, or null when there is none.
        /// </summary>
        public static string GetAmbiguousFilePathText(string phaseName, string basePath, Assembly referenceAssembly, string path, IReporter reporter)
        {
            string found = FindFile(basePath, referenceAssembly, path, true);
            if (found != null)
            {
                return File.ReadAllText(found);
            }

            Report(reporter, path, string.Format(CultureInfo.InvariantCulture, "{0}: could not find the file '{1}'.", phaseName, path));
            return null;
        }

        /// <summary>
        /// The assembly named by assemblyName: referenceAssembly when the name is empty, else a
        /// loaded assembly of that name, else the file of that name beside referenceAssembly
        /// (and, with testPaths, under the current folder), else the assembly that loading by
        /// name finds. Null, with the error reported, when there is none.
        /// </summary>
        public static Assembly GetAssembly(string phaseName, Assembly referenceAssembly, string assemblyName, IReporter reporter, bool testPaths)
        {
            if (string.IsNullOrWhiteSpace(assemblyName))
            {
                return referenceAssembly;
            }

            string simpleName = assemblyName;
            string extension = Path.GetExtension(assemblyName);
            if (string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ".exe", StringComparison.OrdinalIgnoreCase))
            {
                simpleName = Path.GetFileNameWithoutExtension(assemblyName);
            }

            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a =>
                string.Equals(a.GetName().Name, simpleName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(a.FullName, assemblyName, StringComparison.OrdinalIgnoreCase));
            if (loaded != null)
            {
                return loaded;
            }

            string fileName = simpleName == assemblyName ? assemblyName + ".dll" : assemblyName;
            string file = FindFile(null, referenceAssembly, fileName, testPaths);
            try
            {
                if (file != null)
                {
                    return Assembly.LoadFrom(file);
                }

                return Assembly.Load(simpleName);
            }
            catch (Exception exception)
            {
                if (!(exception is FileNotFoundException || exception is FileLoadException || exception is BadImageFormatException))
                {
                    throw;
                }
            }

            Report(reporter, assemblyName, string.Format(CultureInfo.InvariantCulture, "{0}: could not load the assembly '{1}'.", phaseName, assemblyName));
            return null;
        }

        /// <summary>
        /// The text of the resource of assembly named resourceName, or whose name ends with it
        /// once path separators are read as dots. Null, with the error reported, when there is
        /// none.
        /// </summary>
        public static string GetResourceText(string phaseName, Assembly assembly, string resourceName, IReporter reporter)
        {
            if (assembly != null && !string.IsNullOrEmpty(resourceName))
            {
                string dotted = resourceName.Replace('/', '.').Replace('\\', '.');
                string[] names = assembly.GetManifestResourceNames();
                string name = names.FirstOrDefault(n => n == resourceName)
                    ?? names.FirstOrDefault(n => n == dotted || n.EndsWith("." + dotted, StringComparison.Ordinal));
                if (name != null)
                {
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }

            Report(reporter, resourceName, string.Format(CultureInfo.InvariantCulture, "{0}: could not find the resource '{1}' in '{2}'.",
                phaseName, resourceName, assembly == null ? string.Empty : assembly.FullName));
            return null;
        }

        /// <summary>
        /// The type of assembly with the full name typeName, or else the only type with that
        /// short name. Null, with the error reported, when there is none.
        /// </summary>
        public static Type LoadType(string phaseName, Assembly assembly, string typeName, IReporter reporter)
        {
            Type type = null;
            if (assembly != null && !string.IsNullOrEmpty(typeName))
            {
                type = assembly.GetType(typeName, false);
                if (type == null)
                {
                    var matches = assembly.GetTypes().Where(t => t.Name == typeName).ToList();
                    type = matches.Count == 1 ? matches[0] : null;
                }
            }

            if (type == null)
            {
                Report(reporter, typeName, string.Format(CultureInfo.InvariantCulture, "{0}: could not find the type '{1}' in '{2}'.",
                    phaseName, typeName, assembly == null ? string.Empty : assembly.FullName));
            }

            return type;
        }

        /// <summary>
        /// The full path of the first existing candidate for path, or null.
        /// </summary>
        private static string FindFile(string basePath, Assembly referenceAssembly, string path, bool testCurrentFolder)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (Path.IsPathRooted(path))
            {
                return File.Exists(path) ? Path.GetFullPath(path) : null;
            }

            string assemblyFolder = referenceAssembly == null || string.IsNullOrEmpty(referenceAssembly.Location) ? null : Path.GetDirectoryName(referenceAssembly.Location);
            string[] folders = { basePath, assemblyFolder, testCurrentFolder ? Directory.GetCurrentDirectory() : null };
            return folders.Where(folder => !string.IsNullOrEmpty(folder))
                .Select(folder => Path.GetFullPath(Path.Combine(folder, path)))
                .FirstOrDefault(File.Exists);
        }

        private static void Report(IReporter reporter, string name, string message)
        {
            if (reporter != null)
            {
                reporter.ReportError(Path.GetFileName(name ?? string.Empty), name, 0, 0, null, message, "Check the name and the location of the file.");
            }
        }
    }
}
