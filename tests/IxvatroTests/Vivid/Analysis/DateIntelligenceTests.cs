/*
 * Tests the relative-date named sets of date intelligence below its dialog: the MDX that
 * a date hierarchy of the cube model builds for each of the add-in's relative periods, once the
 * dialog has set the hierarchy's day pattern and period levels. The dialog's view model takes the
 * hierarchy's view model, a WPF view model (ViewModelBase holds a Visibility), and the sets go to
 * the pivot table through its manager, which reaches VividGlobals.VividAddIn; Mono can load
 * neither, so the test starts at the hierarchy.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;
using Microsoft.AnalysisServices.AdomdClient;
using Xunit;

namespace IxvatroTests.Vivid.Analysis
{
    public class DateIntelligenceTests
    {
        [Fact]
        public void RelativePeriodsBecomeParallelPeriodsOfTheReferenceDay()
        {
            var connection = new AdomdConnection("Data Source=" + VividTestSupport.DataFile("cube.xml") + ";Initial Catalog=Sales DB");
            connection.Open();
            var hierarchy = new HierarchyCache(connection.Cubes["Sales"].Dimensions.Find("Date").Hierarchies.Find("Calendar"), null);

            var day = DateParsing.ParsePeriod("[Date].[Calendar].[Month].&[20240115]", DateType.Day);
            hierarchy.DayPattern = day.Item2;
            hierarchy.DayDateIntelligence = hierarchy.Levels.Single(l => l.Name == "[Date].[Calendar].[Month]");
            hierarchy.YearDateIntelligence = hierarchy.Levels.Single(l => l.Name == "[Date].[Calendar].[Year]");
            hierarchy.ReferenceDateDelta = TimeSpan.FromDays(1);

            string yesterday = "[Date].[Calendar].[Month].&[" + (DateTime.Now - TimeSpan.FromDays(1)).ToString("yyyyMMdd") + "]";
            var formulas = DateParsing.DateIntelligenceNamedSets.ToDictionary(s => s.Item1, s => hierarchy.GenerateDateIntelligenceRelativeFormula(s.Item2));

            Assert.Equal(yesterday, formulas["Day"]);
            Assert.Equal("ParallelPeriod([Date].[Calendar].[Month], 7, " + yesterday + ")", formulas["Seven Days Ago"]);
            Assert.Equal("ParallelPeriod([Date].[Calendar].[Year], -1, " + yesterday + ")", formulas["Next Year"]);
            // A period whose level the dialog left unassigned gives no set.
            Assert.Null(formulas["Last Quarter"]);
        }

        [Fact]
        public void ACompositeDayKeyGivesItsDayPartWithTheMonthAbbreviation()
        {
            var day = DateParsing.ParsePeriod("[Date].[Day].&[2012]&[3]&[2012Mar15]", DateType.Day);
            string month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(3).Substring(0, 3);

            Assert.Equal(".&[2012" + month + "15]", DateParsing.GenerateMemberStringFromDate(new DateTime(2012, 3, 15), day.Item2));
        }
    }
}
