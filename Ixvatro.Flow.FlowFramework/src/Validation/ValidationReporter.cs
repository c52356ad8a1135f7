/*
 * Collects validation errors and warnings in a set and optionally passes each one to a tracer as
 * it arrives. The many Report overloads all build a ValidationItem and end in
 * Report(ValidationItem), which is the single place where items are stored and traced. A missing
 * phase name falls back to the full name of the calling assembly. The severity queries are
 * computed from the set each time they are read, so they always match its current contents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Markup;
using Ixvatro.Utility.Validation;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public class ValidationReporter : VulcanNotifyPropertyChanged, IReporter
    {
        public ValidationReporter(IValidatorTracer validatorTracer, bool traceOnReport)
            : this()
        {
            ValidatorTracer = validatorTracer;
            TraceOnReport = traceOnReport;
        }

        public ValidationReporter()
        {
            // Items are kept in a set, so an item equal to one already stored is not added again.
            // Its enumeration order, and therefore the order used by ToString and by the lists, is
            // not guaranteed to be the order of reporting.
            ValidationItems = new HashSet<ValidationItem>();
        }

        public string ToString(string prefix)
        {
            var sb = new StringBuilder();

            foreach (var validationItem in ValidationItems)
            {
                // Each item goes on its own line with the prefix in front, so nested reports can
                // be indented by passing spaces.
                sb.Append(prefix).AppendLine(validationItem.ToString());
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            return ToString(string.Empty);
        }

        /// <summary>
        /// Fatal items count as errors here. Each read builds a new list, so changes made to the
        /// list do not reach the reporter.
        /// </summary>
        public IList<ValidationItem> Errors
        {
            get
            {
                return ValidationItems.Where(validationItem => validationItem.Severity == Severity.Error || validationItem.Severity == Severity.Fatal).ToList();
            }
        }

        public bool HasErrors
        {
            get { return ValidationItems.Any(item => item.Severity == Severity.Error || item.Severity == Severity.Fatal); }
        }

        public bool HasFatalErrors
        {
            get { return ValidationItems.Any(item => item.Severity == Severity.Fatal); }
        }

        public bool HasWarnings
        {
            get { return ValidationItems.Any(item => item.Severity == Severity.Warning); }
        }

        /// <summary>
        /// When false, items are only stored, and the caller has to use TraceAll to send them to
        /// the tracer later.
        /// </summary>
        public bool TraceOnReport { get; private set; }
        public HashSet<ValidationItem> ValidationItems { get; private set; }
        public IValidatorTracer ValidatorTracer { get; private set; }

        public IList<ValidationItem> Warnings
        {
            get
            {
                return ValidationItems.Where(validationItem => validationItem.Severity == Severity.Warning).ToList();
            }
        }

        public void Report(string phaseName, IFrameworkItem invalidAstNode, string propertyName, Severity severity, ValidationCode validationCode, string message, string recommendation)
        {
            Report(new ValidationItem(phaseName, invalidAstNode, propertyName, severity, validationCode, message, recommendation));
        }

        public void Report(string phaseName, Severity severity, string message, params object[] parameters)
        {
            Report(phaseName, null, severity, message, parameters);
        }

        public void Report(string phaseName, IFrameworkItem invalidItem, Severity severity, string message, params object[] parameters)
        {
            // A null item gives a message that is not tied to a node.
            Report(new ValidationItem
                       {
                           InvalidItem = invalidItem,
                           Severity = severity,
                           PhaseName = phaseName ?? Assembly.GetCallingAssembly().FullName,
                           Message = string.Format(CultureInfo.InvariantCulture, message, parameters)
                       });
        }

        public void Report(Severity severity, string message, params object[] parameters)
        {
            Report(Assembly.GetCallingAssembly().FullName, null, severity, message, parameters);
        }

        public void Report(IFrameworkItem invalidItem, Severity severity, string message, params object[] parameters)
        {
            Report(Assembly.GetCallingAssembly().FullName, invalidItem, severity, message, parameters);
        }

        public void Report(IFrameworkItem invalidAstNode, string propertyName,
                            Severity severity, ValidationCode validationCode,
                            string message, string recommendation = null)
        {
            // With no phase name given, the full name of the calling assembly is recorded as the
            // phase.
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName,
                        invalidAstNode, propertyName, severity, validationCode,
                        message, recommendation));
        }

        public void Report(string phaseName, string fileName, string filePath, int line,
                            int offset, Severity severity, Exception exception, string message,
                            string recommendation)
        {
            Report(new ValidationItem(phaseName, fileName, filePath, line,
                        offset, severity, exception, message, recommendation));
        }

        public void Report(string fileName, string filePath, int line,
                            int offset, Severity severity, Exception exception, string message,
                            string recommendation = null)
        {
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName,
                fileName, filePath, line, offset, severity, exception, message, recommendation));
        }

        public void ReportError(string fileName, string filePath, int line, int offset, Exception exception, string message,
                            string recommendation)
        {
            Report(Assembly.GetCallingAssembly().FullName, fileName, filePath, line, offset, Severity.Error, exception, message, recommendation);
        }

        /// <summary>
        /// Every overload ends here, so tracing happens once for each item that is actually
        /// reported.
        /// </summary>
        public void Report(ValidationItem validationItem)
        {
            ValidationItems.Add(validationItem);

            // Tracing needs both a tracer and TraceOnReport. Otherwise the item is stored
            // silently.
            if (ValidatorTracer != null && TraceOnReport)
            {
                ValidatorTracer.Trace(validationItem);
            }
        }

        /// <summary>
        /// Merges another reporter's items one by one through Report, so each one is traced if
        /// tracing is on and duplicates are skipped by the set.
        /// </summary>
        public void Report(ValidationReporter templateExpansionValidationReporter)
        {
            foreach (var validationItem in templateExpansionValidationReporter.ValidationItems)
                Report(validationItem);
        }

        /// <summary>
        /// Clears only the stored items; the tracer and the trace setting stay as they are.
        /// </summary>
        public void Reset()
        {
            ValidationItems.Clear();
        }

        /// <summary>
        /// Does nothing when there is no tracer, and does not depend on TraceOnReport.
        /// </summary>
        public void TraceAll()
        {
            if (ValidatorTracer != null)
                ValidatorTracer.TraceAll(this);
        }
    }
}
