/*
 * Holds one main report and the reports nested under it; adding a new top-level report demotes the
 * current main report to a sub-report.
 */
using System.Collections.Generic;
using Ixvatro.Vivid.DataContracts;

namespace Ixvatro.Vivid
{
    public class NestedReports
    {
        public Report MainReport { get; private set; }
        public List<Report> SubReports { get; private set; }

        public NestedReports()
            : this(null)
        { }

        public NestedReports(Report report)
        {
            SubReports = new List<Report>();
            MainReport = report;
        }

        public void AddNewSubReport(Report report)
        {
            SubReports.Add(report);
        }

        public void AddNewTopLevelReport(Report report)
        {
            // The previous main report, even a null one from the parameterless constructor, is
            // kept as a sub-report.
            SubReports.Add(MainReport);
            MainReport = report;
        }
    }
}
