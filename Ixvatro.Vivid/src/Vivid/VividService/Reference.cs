namespace Vivid.VividService
{
    using System.CodeDom.Compiler;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Syndication;

    using Ixvatro.Vivid.DataContracts;

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "VividService.INewsfeedService")]
    public interface INewsfeedService
    {
        [OperationContract(Action = "http://tempuri.org/INewsfeedService/GetNews", ReplyAction = "http://tempuri.org/INewsfeedService/GetNewsResponse")]
        SyndicationFeedFormatter GetNews(string format);

        [OperationContract(Action = "http://tempuri.org/INewsfeedService/GetXlsx", ReplyAction = "http://tempuri.org/INewsfeedService/GetXlsxResponse")]
        Stream GetXlsx(string id);

        [OperationContract(Action = "http://tempuri.org/INewsfeedService/CreateFeedForReportAndFormat", ReplyAction = "http://tempuri.org/INewsfeedService/CreateFeedForReportAndFormatResponse")]
        SyndicationFeedFormatter CreateFeedForReportAndFormat(string reportId, string format);

        [OperationContract(Action = "http://tempuri.org/INewsfeedService/CreateFeedForReport", ReplyAction = "http://tempuri.org/INewsfeedService/CreateFeedForReportResponse")]
        SyndicationFeedFormatter CreateFeedForReport(string reportId);

        [OperationContract(Action = "http://tempuri.org/INewsfeedService/CreateFeedForUserAndFormat", ReplyAction = "http://tempuri.org/INewsfeedService/CreateFeedForUserAndFormatResponse")]
        SyndicationFeedFormatter CreateFeedForUserAndFormat(string userName, string format);

        [OperationContract(Action = "http://tempuri.org/INewsfeedService/CreateFeedForUser", ReplyAction = "http://tempuri.org/INewsfeedService/CreateFeedForUserResponse")]
        SyndicationFeedFormatter CreateFeedForUser(string userName);
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "VividService.IVividService")]
    public interface IVividService
    {
        [OperationContract(Action = "http://tempuri.org/IVividService/GetGeographicLocation", ReplyAction = "http://tempuri.org/IVividService/GetGeographicLocationResponse")]
        GeographicLocationMapping GetGeographicLocation(string name);

        [OperationContract(Action = "http://tempuri.org/IVividService/GetAllServerReports", ReplyAction = "http://tempuri.org/IVividService/GetAllServerReportsResponse")]
        ObservableCollection<Report> GetAllServerReports();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetAllServerRoles", ReplyAction = "http://tempuri.org/IVividService/GetAllServerRolesResponse")]
        ObservableCollection<Role> GetAllServerRoles();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetAllServerOrganizations", ReplyAction = "http://tempuri.org/IVividService/GetAllServerOrganizationsResponse")]
        ObservableCollection<Organization> GetAllServerOrganizations();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetServerReports", ReplyAction = "http://tempuri.org/IVividService/GetServerReportsResponse")]
        ObservableCollection<Report> GetServerReports();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetServerRoles", ReplyAction = "http://tempuri.org/IVividService/GetServerRolesResponse")]
        ObservableCollection<Role> GetServerRoles();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetServerOrganizations", ReplyAction = "http://tempuri.org/IVividService/GetServerOrganizationsResponse")]
        ObservableCollection<Organization> GetServerOrganizations();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetServerTags", ReplyAction = "http://tempuri.org/IVividService/GetServerTagsResponse")]
        ObservableCollection<Tag> GetServerTags();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetServerVisualizers", ReplyAction = "http://tempuri.org/IVividService/GetServerVisualizersResponse")]
        ObservableCollection<Visualizer> GetServerVisualizers();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetMe", ReplyAction = "http://tempuri.org/IVividService/GetMeResponse")]
        User GetMe();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetUsersInRole", ReplyAction = "http://tempuri.org/IVividService/GetUsersInRoleResponse")]
        ObservableCollection<User> GetUsersInRole(Role role);

        [OperationContract(Action = "http://tempuri.org/IVividService/GetUsersInOrganization", ReplyAction = "http://tempuri.org/IVividService/GetUsersInOrganizationResponse")]
        ObservableCollection<User> GetUsersInOrganization(Organization organization);

        [OperationContract(Action = "http://tempuri.org/IVividService/IsAdmin", ReplyAction = "http://tempuri.org/IVividService/IsAdminResponse")]
        bool IsAdmin();

        [OperationContract(Action = "http://tempuri.org/IVividService/IsSuperAnalyst", ReplyAction = "http://tempuri.org/IVividService/IsSuperAnalystResponse")]
        bool IsSuperAnalyst();

        [OperationContract(Action = "http://tempuri.org/IVividService/IsSpecificRole", ReplyAction = "http://tempuri.org/IVividService/IsSpecificRoleResponse")]
        bool IsSpecificRole(string role);

        [OperationContract(Action = "http://tempuri.org/IVividService/PublishReport", ReplyAction = "http://tempuri.org/IVividService/PublishReportResponse")]
        bool PublishReport(Report report);

        [OperationContract(Action = "http://tempuri.org/IVividService/UpdateReport", ReplyAction = "http://tempuri.org/IVividService/UpdateReportResponse")]
        bool UpdateReport(Report mainReport, bool doPurge);

        [OperationContract(Action = "http://tempuri.org/IVividService/DeleteReport", ReplyAction = "http://tempuri.org/IVividService/DeleteReportResponse")]
        bool DeleteReport(Report report);

        [OperationContract(Action = "http://tempuri.org/IVividService/GetCubeFieldDataType", ReplyAction = "http://tempuri.org/IVividService/GetCubeFieldDataTypeResponse")]
        FieldTypeDescriptor GetCubeFieldDataType(string cube, int reportId, string fieldName);

        [OperationContract(Action = "http://tempuri.org/IVividService/GetFullReport", ReplyAction = "http://tempuri.org/IVividService/GetFullReportResponse")]
        Report GetFullReport(int reportID);

        [OperationContract(Action = "http://tempuri.org/IVividService/GetMyReports", ReplyAction = "http://tempuri.org/IVividService/GetMyReportsResponse")]
        ObservableCollection<Report> GetMyReports();

        [OperationContract(Action = "http://tempuri.org/IVividService/GetCapabilitiesMatrix", ReplyAction = "http://tempuri.org/IVividService/GetCapabilitiesMatrixResponse")]
        CapabilitiesMatrix GetCapabilitiesMatrix();

        [OperationContract(Action = "http://tempuri.org/IVividService/RemoveUserFromRole", ReplyAction = "http://tempuri.org/IVividService/RemoveUserFromRoleResponse")]
        bool RemoveUserFromRole(User theUser, Role role);

        [OperationContract(Action = "http://tempuri.org/IVividService/RemoveUserFromOrganization", ReplyAction = "http://tempuri.org/IVividService/RemoveUserFromOrganizationResponse")]
        bool RemoveUserFromOrganization(User theUser, Organization organization);

        [OperationContract(Action = "http://tempuri.org/IVividService/AddUserToRole", ReplyAction = "http://tempuri.org/IVividService/AddUserToRoleResponse")]
        bool AddUserToRole(User theUser, Role role);

        [OperationContract(Action = "http://tempuri.org/IVividService/AddUserToOrganization", ReplyAction = "http://tempuri.org/IVividService/AddUserToOrganizationResponse")]
        bool AddUserToOrganization(User theUser, Organization organization);

        [OperationContract(Action = "http://tempuri.org/IVividService/UpdateRoles", ReplyAction = "http://tempuri.org/IVividService/UpdateRolesResponse")]
        bool UpdateRoles(ObservableCollection<Role> roles);

        [OperationContract(Action = "http://tempuri.org/IVividService/UpdateOrganizations", ReplyAction = "http://tempuri.org/IVividService/UpdateOrganizationsResponse")]
        bool UpdateOrganizations(ObservableCollection<Organization> organizations);

        [OperationContract(Action = "http://tempuri.org/IVividService/UpdateTags", ReplyAction = "http://tempuri.org/IVividService/UpdateTagsResponse")]
        bool UpdateTags(ObservableCollection<Tag> tags);

        [OperationContract(Action = "http://tempuri.org/IVividService/UpdateVisualizers", ReplyAction = "http://tempuri.org/IVividService/UpdateVisualizersResponse")]
        bool UpdateVisualizers(ObservableCollection<Visualizer> visualizers);
    }
}
