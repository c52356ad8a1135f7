/*
 * Runs one job end to end: Run builds a fresh XmlIR from the XSD path and adds every source file
 * and then every include file. It then copies any compiler settings onto the IR, loads the
 * workflow definition, picks the named or default workflow and executes its graph against that IR.
 * A missing file is not thrown but reported to the context's validation reporter, so the run goes
 * on with the files that were found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Properties;
using Ixvatro.Utility.Extensions;
using System.IO;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// The Runner class is designed to act as the interface for a client
    /// application to run a FlowFramework job. It constructs the IR and
    /// PhaseWorkflow objects with all necessary data and then executes.
    /// </summary>
    public class Runner
    {
        /// <summary>
        /// Only the two paths are expanded, once, here: "%TEMP%\flow.xsd" becomes the real temp
        /// path, while the workflow name is kept as given and a value assigned to XsdPath later is
        /// used unexpanded.
        /// </summary>
        public Runner(string xsdPath, string workflowPath, string workflowName)
        {
            WorkflowName = workflowName;
            XsdPath = Environment.ExpandEnvironmentVariables(xsdPath);
            WorkflowPath = Environment.ExpandEnvironmentVariables(workflowPath);
        }

        /// <summary>
        /// Name of the actual workflow to run
        /// </summary>
        public string WorkflowName { get; set; }

        /// <summary>
        /// File path to the phase workflow definition file
        /// </summary>
        public string WorkflowPath { get; private set; }

        /// <summary>
        /// File path to the XSD used to validate the source files
        /// </summary>
        public string XsdPath { get; set; }

        /// <summary>
        /// Starts and runs the PhaseWorkflow
        /// </summary>
        /// <param name="runnableContext">Runnable context to execute</param>
        /// <param name="sources">Source files</param>
        /// <param name="includes">Include files</param>
        /// <returns>Generated code and workflow IR</returns>
        public IIR Run(RunnableContext runnableContext, IEnumerable<string> sources, IEnumerable<string> includes)
        {
            return Run(runnableContext, sources, includes, null);
        }

        /// <summary>
        /// Starts and runs the PhaseWorkflow
        /// </summary>
        /// <param name="runnableContext">Runnable context to execute</param>
        /// <param name="sources">Source files</param>
        /// <param name="includes">Include files</param>
        /// <param name="compilerSettings">Compiler settings</param>
        /// <returns>Generated code and workflow IR</returns>
        public IIR Run(RunnableContext runnableContext, IEnumerable<string> sources, IEnumerable<string> includes, IDictionary<string, object> compilerSettings)
        {
            // Caching is switched off before any file is added, because every AddXml call passes
            // this flag along.
            XmlIR xmlIr = new XmlIR(XsdPath) {CacheDocuments = false};
            AddFilesToXmlIr(runnableContext, xmlIr, sources, XmlIRDocumentType.Source);
            AddFilesToXmlIr(runnableContext, xmlIr, includes, XmlIRDocumentType.Include);

            // Assigning through the indexer means each caller's key replaces an entry of the same
            // name already in CompilerSettings.
            if (compilerSettings != null)
            {
                foreach (var setting in compilerSettings)
                {
                    xmlIr.CompilerSettings[setting.Key] = setting.Value;
                }
            }

            // A relative workflow path is resolved against the process's current directory, not
            // against the XSD or source locations.
            PhaseWorkflowLoader phaseWorkflowLoader = new PhaseWorkflowLoader(Path.GetFullPath(WorkflowPath), runnableContext);

            // A blank name, such as "" or "  ", falls back to the default workflow named by the
            // definition file.
            string workflowName = WorkflowName.IsNullOrWhiteSpace() ? phaseWorkflowLoader.DefaultWorkflowName : WorkflowName;

            PhaseWorkflow workflow = phaseWorkflowLoader.PhaseWorkflowsByName[workflowName];

            // Only the first result of the graph execution is returned; when it yields none,
            // FirstOrDefault hands null to the caller.
            return workflow.ExecutePhaseWorkflowGraph(xmlIr).FirstOrDefault();
        }

        /// <summary>
        /// Adds file and dependent files to the XmlIR in the runnable context
        /// </summary>
        /// <param name="runnableContext">Runnable context being used</param>
        /// <param name="xmlIr">XmlIR to add file to</param>
        /// <param name="file">File to add</param>
        /// <param name="documentType">Document type (source/include) of the file</param>
        private static void AddFileToXmlIr(RunnableContext runnableContext, XmlIR xmlIr, string file, XmlIRDocumentType documentType)
        {
            // Existence is checked on the path as given, relative to the current directory, while
            // the IR receives the full path.
            if (File.Exists(file))
            {
                xmlIr.AddXml(Path.GetFullPath(file), documentType, xmlIr.CacheDocuments);
            }
            else
            {
                // The exception only carries the file name to the reporter and is never thrown;
                // the error has no location (line and column -1), and the method returns so the
                // remaining files are still added.
                FileNotFoundException fileNotFoundException = new FileNotFoundException(String.Format(CultureInfo.CurrentCulture, Resources.FileNotFound, file), file);
                string errorText = String.Format(CultureInfo.CurrentCulture, Resources.FileNotFound, file);
                runnableContext.ValidationReporter.Report(string.Empty, string.Empty, -1, -1, Severity.Error, fileNotFoundException, errorText, string.Empty);
            }
        }

        /// <summary>
        /// Adds files to the XmlIR in the runnable context
        /// </summary>
        /// <param name="runnableContext">Runnable context being used</param>
        /// <param name="xmlIr">XmlIR to add file to</param>
        /// <param name="files">Files to add</param>
        /// <param name="documentType">Document type (source/include) of the file</param>
        private static void AddFilesToXmlIr(RunnableContext runnableContext, XmlIR xmlIr, IEnumerable<string> files, XmlIRDocumentType documentType)
        {
            // A null list is treated as empty, so a caller may pass null for either sources or
            // includes.
            if (files != null)
            {
                foreach (string file in files)
                {
                    AddFileToXmlIr(runnableContext, xmlIr, file, documentType);
                }
            }
        }


    }
}
