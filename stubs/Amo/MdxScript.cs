/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): the MDX script
 * of a cube, its commands edited locally and written back to the cube file by Update.
 */
namespace Microsoft.AnalysisServices
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The MDX script of a cube.
    /// </summary>
    public sealed class MdxScript
    {
        /// <summary>
        /// Creates the script of the cube with commands of the given texts.
        /// </summary>
        internal MdxScript(Cube cube, IEnumerable<string> commands)
        {
            Parent = cube;
            Commands = new CommandCollection();
            foreach (string text in commands)
            {
                Commands.Add(new Command { Text = text });
            }
        }

        /// <summary>
        /// The script's commands.
        /// </summary>
        public CommandCollection Commands { get; private set; }

        /// <summary>
        /// The cube holding the script.
        /// </summary>
        internal Cube Parent { get; private set; }

        /// <summary>
        /// Writes the commands into the cube's script in the cube file. Throws
        /// OperationException when the file no longer holds the cube or cannot be written.
        /// </summary>
        public void Update(UpdateOptions options, UpdateMode mode)
        {
            Database database = Parent.Parent;
            string path = database.Parent.FilePath;
            try
            {
                XDocument document = XDocument.Load(path);
                XElement root = document.Root;
                XElement cube = (string)root.Attribute("name") == database.Name
                    ? root.Elements("cube").FirstOrDefault(element => (string)element.Attribute("name") == Parent.Name)
                    : null;
                if (cube == null)
                {
                    throw new OperationException("The cube file holds no cube " + Parent.Name + " in database " + database.Name + ".");
                }

                XElement script = cube.Element("script");
                if (script == null)
                {
                    script = new XElement("script");
                    cube.Add(script);
                }

                script.ReplaceNodes(Commands.Select(command => new XElement("command", command.Text ?? string.Empty)));
                document.Save(path);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is System.Xml.XmlException)
            {
                throw new OperationException("Cannot update the script in " + path + ": " + exception.Message, exception);
            }
        }
    }
}
