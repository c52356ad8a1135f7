/*
 * Runs the engine over test sources and checks that the findings it reports match expected
 * regular-expression templates. CheckResource copies embedded resources to temporary files, calls
 * CheckFiles, and deletes the copies afterwards. CheckFiles runs a Runner with a fresh reporter
 * and passes the reported items to CheckValidationItems, which fills a ComparisonSummary. The
 * ExactCount option adds a strict count check.
 */
#region Namespaces

using System.Linq;
using System.Reflection;
using System.Collections.Generic;

using Ixvatro.Utility;
using Ixvatro.Utility.Compare.Engine;

using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;

using Ixvatro.Flow.FlowFramework.Utility;

using Ixvatro.Utility.Tuples;

using ConsoleTracer = Ixvatro.Flow.FlowFramework.Utility.ConsoleTracer;

#endregion

namespace Ixvatro.Flow.FlowFramework.Compare
{
    public class ValidationItemComparer
    {
        #region Constructors

        public ValidationItemComparer()
        {
            // No options, so counts are not required to match exactly.
            ValidationItemComparerOptions = ValidationItemComparerOptions.None;
        }

        public ValidationItemComparer(ValidationItemComparerOptions validationItemComparerOptions)
        {
            ValidationItemComparerOptions = validationItemComparerOptions;
        }

        #endregion

        #region Properties

        public ValidationItemComparerOptions ValidationItemComparerOptions { get; set; }

        #endregion

        #region Public Helper Functions

        /// <summary>
        /// Process flow given xsd, xml and compare content with array of dynamic objects.
        /// </summary>
        /// <param name="xsdPath"></param>
        /// <param name="phaseWorkflowPath"></param>
        /// <param name="phaseWorkflowName"></param>
        /// <param name="sources"></param>
        /// <param name="includes"></param>
        /// <param name="regexTemplates"></param>
        /// <returns></returns>
        public ComparisonSummary CheckFiles(string xsdPath, string phaseWorkflowPath, string phaseWorkflowName, IEnumerable<string> sources, IEnumerable<string> includes, IList<ValidationItemRegexTemplate> regexTemplates)
        {
            // The schema, workflow path and workflow name configure the run; sources and includes
            // are the files it processes.
            var runner = new Runner(xsdPath, phaseWorkflowPath, phaseWorkflowName);

            // A new reporter per call keeps findings from earlier runs out of the comparison.
            var engineContext = new RunnableContext(new ValidationReporter());

            runner.Run(engineContext, sources, includes);

            // ToList takes a snapshot of the items before they are compared.
            var comparisonSummary = CheckValidationItems(engineContext.ValidationReporter.ValidationItems.ToList(), regexTemplates);

            // Every reported item, matched or not, is also recorded in OtherErrors as text.
            foreach (ValidationItem validationItem in  engineContext.ValidationReporter.ValidationItems)
                comparisonSummary.OtherErrors.Add(validationItem.ToString());

            return comparisonSummary;
        }

        /// <summary>
        /// Process flow given xsd, xml and compare content with array of dynamic objects.
        /// </summary>
        /// <param name="xsdPath"></param>
        /// <param name="phaseWorkflowPath"></param>
        /// <param name="phaseWorkflowName"></param>
        /// <param name="resourceAssembly"></param>
        /// <param name="resourcePrefix"></param>
        /// <param name="sourceFile"></param>
        /// <param name="regexTemplates"></param>
        /// <returns></returns>
        public ComparisonSummary CheckResource(string xsdPath, string phaseWorkflowPath, string phaseWorkflowName, Assembly resourceAssembly, string resourcePrefix, string sourceFile, IList<ValidationItemRegexTemplate> regexTemplates)
        {
            // One source file and no includes.
            return CheckResource(xsdPath, phaseWorkflowPath, phaseWorkflowName, resourceAssembly, resourcePrefix, new[]{sourceFile}, null, regexTemplates);
        }

        /// <summary>
        /// Process flow given xsd, xml and compare content with array of dynamic objects.
        /// </summary>
        /// <param name="xsdPath"></param>
        /// <param name="phaseWorkflowPath"></param>
        /// <param name="phaseWorkflowName"></param>
        /// <param name="resourceAssembly"></param>
        /// <param name="resourcePrefix"></param>
        /// <param name="sources"></param>
        /// <param name="includes"></param>
        /// <param name="regexTemplates"></param>
        /// <returns></returns>
        public ComparisonSummary CheckResource(string xsdPath, string phaseWorkflowPath, string phaseWorkflowName, Assembly resourceAssembly, string resourcePrefix, IEnumerable<string> sources, IEnumerable<string> includes, IList<ValidationItemRegexTemplate> regexTemplates)
        {
            var sourceTests = new List<string>();
            var includeTests = new List<string>();

            try
            {
                // Each named resource is written to a temp file whose path replaces the name; null
                // lists add nothing.
                if (sources != null) sourceTests.AddRange(sources.Select(resource => ResourceManager.LoadResourceToTempFile(resourceAssembly, resourcePrefix, resource)));
                if (includes != null) includeTests.AddRange(includes.Select(resource => ResourceManager.LoadResourceToTempFile(resourceAssembly, resourcePrefix, resource)));
                    
                return CheckFiles(xsdPath, phaseWorkflowPath, phaseWorkflowName, sourceTests, includeTests, regexTemplates);
            }
            finally
            {
                // Temp files are deleted once CheckFiles returns or anything above throws.
                foreach (string item in sourceTests)
                    ResourceManager.CleanTempFile(item);

                foreach (string item in includeTests)
                    ResourceManager.CleanTempFile(item);
            }
        }

        #endregion

        #region Validation Items/Templates Check Helper Functions

        /// <summary>
        /// Check Validation Item list to ensure each regex tempalate appears at least once.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public ComparisonSummary CheckValidationItems(IList<ValidationItem> left, IList<ValidationItemRegexTemplate> right)
        {
            var checkExactCount = HasComparerOption(ValidationItemComparerOptions.ExactCount);
            var returnValues = new ComparisonSummary();

            // With no templates, any reported item is a failure. Example: 2 items and 0 templates
            // gives one report naming 2 and 0, while 0 items and 0 templates falls through to the
            // loop below and reports nothing.
            if (right.Count == 0 && left.Count != 0)
            {
                returnValues.Report(null, null, null, left.Count, right.Count, left.Count, right.Count,
                                    "Validation Item Count {0} does not equal expected Validation Test Templates {1} count of zero.",
                                    left.Count, right.Count);
            }
            else if (checkExactCount && left.Count != right.Count)
            {
                // Reached only with ExactCount set and the counts differing, for example 3 items
                // against 2 templates; no template matching is done then.
                returnValues.Report(null, null, null, left.Count, right.Count, left.Count, right.Count,
                                    "Validation Item Count {0} does not equal expected Validation Test Templates {1}",
                                    left.Count, right.Count);
            }
            else
            {
                // Each template needs at least one matching item; one item may satisfy several
                // templates, and extra items are allowed unless ExactCount is set.
                foreach (ValidationItemRegexTemplate item in right)
                {
                    var templateFound = false;

                    foreach (ValidationItem validationItem in left)
                    {
                        Tuple<int, int> result =item.CheckRegexMatch(validationItem);

                        // A match is when the two numbers from CheckRegexMatch are equal; the
                        // first such item ends the search for this template.
                        if (result.Item1 == result.Item2)
                        {
                            templateFound = true;
                            break;
                        }
                    }

                    if (!templateFound)
                    {
                        // One report per template with no match, carrying the template text.
                        returnValues.Report(null, null, null, null, null, null, right, "Could not find Validation Item which matches template:" + item);
                    }
                }
            }

            return returnValues;
        }

        #endregion

        #region Private Helper Functions

        private bool HasComparerOption(ValidationItemComparerOptions validationItemComparerOption)
        {
            // Bitwise test that is true only when every bit of the given option is also set in the
            // current options.
            return ((ValidationItemComparerOptions & validationItemComparerOption) == validationItemComparerOption);
        }

        #endregion
    }
}
