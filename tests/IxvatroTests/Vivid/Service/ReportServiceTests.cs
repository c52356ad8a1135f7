/*
 * Tests the add-in's reports against the stand-in report service: publishing a workbook as a
 * report, fetching it by id with its workbook (and nothing for a missing id), updating, tagging and
 * deleting it, the report lists behind the ribbon's browse menus and the report list, and
 * geocoding a place name for the map; a sheet serialized for a report leaves its workbook at its
 * file. The context manager, which opens a fetched report and binds
 * it and which the map's data points ask for geocodes, can't be made here: it reaches the add-in
 * through VividGlobals, whose VividAddIn holds WPF panes.
 */
using System.IO;
using System.Linq;
using Ixvatro.Vivid;
using Ixvatro.Vivid.DataContracts;
using IxvatroTests.Excel;
using Xunit;

namespace IxvatroTests.Vivid.Service
{
    [Collection("Vivid")]
    public class ReportServiceTests : System.IDisposable
    {
        private const int Port = 18702;
        private readonly InMemoryExcel _excel = new InMemoryExcel();
        private readonly TestReportService _service = new TestReportService(Port);

        public void Dispose()
        {
            _service.Dispose();
        }

        /// <summary>
        /// A report of the active workbook, prepared as the publish pane prepares it.
        /// </summary>
        private Report PrepareReport(ServiceConnector connector, string title)
        {
            var report = new Report { Title = title, Description = title + " by region" };
            report.Serialization = SerialCube.Serialize(_excel.Application.ActiveWorkbook, false);
            report.Author = connector.GetMe();
            return report;
        }

        [Fact]
        public void AWorkbookIsPublishedFetchedUpdatedTaggedAndDeleted()
        {
            ServiceConnector connector = _service.Connect();
            Report prepared = PrepareReport(connector, "Sales");

            Assert.True(connector.PublishReport(prepared));
            connector.Sync();
            Report published = connector.GetFullReport(connector.Reports.Single().ReportID);
            Assert.Equal("Sales", published.Title);
            Assert.Equal(@"CORP\ana", published.Author.UserName);
            Assert.Equal(prepared.Serialization.WorkbookData, published.Serialization.WorkbookData);
            Assert.Null(connector.GetFullReport(published.ReportID + 100));

            connector.Tags.Add(new Tag { Name = "Quarterly" });
            connector.Update();
            connector.Sync();
            published.Title = "Sales 2";
            published.Tags.Add(connector.Tags.Single());
            Assert.True(connector.UpdateReport(published, true));
            connector.Sync();
            Assert.Equal("Sales 2", connector.Reports.Single().Title);
            Assert.Equal("Quarterly", connector.Reports.TagsWithReports.Single().Name);

            Assert.True(connector.DeleteReport(published));
            connector.Sync();
            Assert.Empty(connector.Reports);
        }

        [Fact]
        public void ASheetSerializedForAReportLeavesItsWorkbookAtItsFile()
        {
            var workbook = _excel.Application.ActiveWorkbook;
            string path = Path.Combine(Path.GetTempPath(), "serialcube-" + System.Guid.NewGuid().ToString("N") + ".xlsx");
            workbook.SaveAs(path, null, null, null, null, null, Ixvatro.ReportInterface.SaveAsAccessMode.NoChange, null, null, null, null, null);

            ReportSerialization serialization = SerialCube.Serialize(workbook.ActiveSheet);
            File.Delete(path);

            Assert.NotEmpty(serialization.WorkbookData);
            Assert.Equal(Path.GetFullPath(path), workbook.FullName);
        }

        [Fact]
        public void TheBrowseMenusListMyOrganizationRoleAndTagReports()
        {
            Role sales = _service.Store.AddRole("Sales");
            Organization north = _service.Store.AddOrganization("North");
            _service.Me.Roles.Add(sales);
            User ben = _service.Store.AddUser(@"CORP\ben", "Ben", "Ch");
            ServiceConnector connector = _service.Connect();
            Report mine = PrepareReport(connector, "Mine");
            mine.Organizations.Add(connector.Organizations.Single());
            Assert.True(connector.PublishReport(mine));
            _service.Store.CurrentUserName = ben.UserName;
            Report shared = PrepareReport(connector, "Shared");
            shared.Roles.Add(sales);
            Assert.True(connector.PublishReport(shared));
            Assert.True(connector.PublishReport(PrepareReport(connector, "Private")));
            _service.Store.CurrentUserName = _service.Me.UserName;

            ServerReportCollection reports = connector.SyncReportsWithServer();

            Assert.Equal(new[] { "Mine", "Shared" }, reports.Select(r => r.Title).OrderBy(t => t));
            Assert.Equal(new[] { "Mine" }, reports[connector.ConnectedAs].Select(r => r.Title));
            Assert.Equal("North", reports.OrganizationsWithReports.Single().Name);
            Assert.Equal(new[] { "Mine" }, reports[(NamedEntity)north].Select(r => r.Title));
            Assert.Equal(new[] { "Shared" }, reports[(NamedEntity)reports.RolesWithReports.Single()].Select(r => r.Title));
            Assert.Empty(reports.TagsWithReports);
        }

        [Fact]
        public void APlaceNameIsGeocodedByTheService()
        {
            _service.Store.AddLocation(new GeographicLocationMapping { Name = "Springfield", Latitude = 39.8, Longitude = -89.65 });
            ServiceConnector connector = _service.Connect();

            GeographicLocationMapping location = connector.GetGeographicLocation("Springfield");

            Assert.Equal(39.8, location.Latitude);
            Assert.Equal(-89.65, location.Longitude);
            Assert.Null(connector.GetGeographicLocation("Atlantis"));
        }
    }
}
