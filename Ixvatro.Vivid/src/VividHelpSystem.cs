/*
 * Opens the add-in's help: the compiled help file Vivid.chm beside the add-in's assembly, at the
 * topic a window or command names (its documentation path, such as "ConfiguringVivid.html"), or
 * at the table of contents when no topic is given.
 */
namespace Ixvatro.Vivid
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Shows help topics from the add-in's help file.
    /// </summary>
    public static class VividHelpSystem
    {
        /// <summary>
        /// The help file's name; it is looked for in the folder of the add-in's assembly.
        /// </summary>
        private const string HelpFileName = "Vivid.chm";

        /// <summary>
        /// Opens the help file at the topic, or at its contents when the topic is null or empty.
        /// </summary>
        /// <param name="documentationPath">The topic's path inside the help file.</param>
        public static void ShowContextSensitiveHelp(string documentationPath)
        {
            string helpFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), HelpFileName);
            if (String.IsNullOrEmpty(documentationPath))
            {
                Help.ShowHelp(null, helpFile, HelpNavigator.TableOfContents);
            }
            else
            {
                Help.ShowHelp(null, helpFile, HelpNavigator.Topic, documentationPath);
            }
        }
    }
}
