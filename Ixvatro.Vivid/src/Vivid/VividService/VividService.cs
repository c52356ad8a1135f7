namespace Vivid.VividService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class VividServiceClient : System.ServiceModel.ClientBase<IVividService>, IVividService {
        
        public VividServiceClient() {
        }
        
        public VividServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public VividServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VividServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VividServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Ixvatro.Vivid.DataContracts.GeographicLocationMapping GetGeographicLocation(string name) {
            return base.Channel.GetGeographicLocation(name);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Report> GetAllServerReports() {
            return base.Channel.GetAllServerReports();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Role> GetAllServerRoles() {
            return base.Channel.GetAllServerRoles();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Organization> GetAllServerOrganizations() {
            return base.Channel.GetAllServerOrganizations();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Report> GetServerReports() {
            return base.Channel.GetServerReports();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Role> GetServerRoles() {
            return base.Channel.GetServerRoles();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Organization> GetServerOrganizations() {
            return base.Channel.GetServerOrganizations();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Tag> GetServerTags() {
            return base.Channel.GetServerTags();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Visualizer> GetServerVisualizers() {
            return base.Channel.GetServerVisualizers();
        }
        
        public Ixvatro.Vivid.DataContracts.User GetMe() {
            return base.Channel.GetMe();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.User> GetUsersInRole(Ixvatro.Vivid.DataContracts.Role role) {
            return base.Channel.GetUsersInRole(role);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.User> GetUsersInOrganization(Ixvatro.Vivid.DataContracts.Organization organization) {
            return base.Channel.GetUsersInOrganization(organization);
        }
        
        public bool IsAdmin() {
            return base.Channel.IsAdmin();
        }
        
        public bool IsSuperAnalyst() {
            return base.Channel.IsSuperAnalyst();
        }
        
        public bool IsSpecificRole(string role) {
            return base.Channel.IsSpecificRole(role);
        }
        
        public bool PublishReport(Ixvatro.Vivid.DataContracts.Report report) {
            return base.Channel.PublishReport(report);
        }
        
        public bool UpdateReport(Ixvatro.Vivid.DataContracts.Report mainReport, bool doPurge) {
            return base.Channel.UpdateReport(mainReport, doPurge);
        }
        
        public bool DeleteReport(Ixvatro.Vivid.DataContracts.Report report) {
            return base.Channel.DeleteReport(report);
        }
        
        public Ixvatro.Vivid.DataContracts.FieldTypeDescriptor GetCubeFieldDataType(string cube, int reportId, string fieldName) {
            return base.Channel.GetCubeFieldDataType(cube, reportId, fieldName);
        }
        
        public Ixvatro.Vivid.DataContracts.Report GetFullReport(int reportID) {
            return base.Channel.GetFullReport(reportID);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Report> GetMyReports() {
            return base.Channel.GetMyReports();
        }
        
        public Ixvatro.Vivid.DataContracts.CapabilitiesMatrix GetCapabilitiesMatrix() {
            return base.Channel.GetCapabilitiesMatrix();
        }
        
        public bool RemoveUserFromRole(Ixvatro.Vivid.DataContracts.User theUser, Ixvatro.Vivid.DataContracts.Role role) {
            return base.Channel.RemoveUserFromRole(theUser, role);
        }
        
        public bool RemoveUserFromOrganization(Ixvatro.Vivid.DataContracts.User theUser, Ixvatro.Vivid.DataContracts.Organization organization) {
            return base.Channel.RemoveUserFromOrganization(theUser, organization);
        }
        
        public bool AddUserToRole(Ixvatro.Vivid.DataContracts.User theUser, Ixvatro.Vivid.DataContracts.Role role) {
            return base.Channel.AddUserToRole(theUser, role);
        }
        
        public bool AddUserToOrganization(Ixvatro.Vivid.DataContracts.User theUser, Ixvatro.Vivid.DataContracts.Organization organization) {
            return base.Channel.AddUserToOrganization(theUser, organization);
        }
        
        public bool UpdateRoles(System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Role> roles) {
            return base.Channel.UpdateRoles(roles);
        }
        
        public bool UpdateOrganizations(System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Organization> organizations) {
            return base.Channel.UpdateOrganizations(organizations);
        }
        
        public bool UpdateTags(System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Tag> tags) {
            return base.Channel.UpdateTags(tags);
        }
        
        public bool UpdateVisualizers(System.Collections.ObjectModel.ObservableCollection<Ixvatro.Vivid.DataContracts.Visualizer> visualizers) {
            return base.Channel.UpdateVisualizers(visualizers);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NewsfeedServiceClient : System.ServiceModel.ClientBase<INewsfeedService>, INewsfeedService {
        
        public NewsfeedServiceClient() {
        }
        
        public NewsfeedServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NewsfeedServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NewsfeedServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NewsfeedServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.ServiceModel.Syndication.SyndicationFeedFormatter GetNews(string format) {
            return base.Channel.GetNews(format);
        }
        
        public System.IO.Stream GetXlsx(string id) {
            return base.Channel.GetXlsx(id);
        }
        
        public System.ServiceModel.Syndication.SyndicationFeedFormatter CreateFeedForReportAndFormat(string reportId, string format) {
            return base.Channel.CreateFeedForReportAndFormat(reportId, format);
        }
        
        public System.ServiceModel.Syndication.SyndicationFeedFormatter CreateFeedForReport(string reportId) {
            return base.Channel.CreateFeedForReport(reportId);
        }
        
        public System.ServiceModel.Syndication.SyndicationFeedFormatter CreateFeedForUserAndFormat(string userName, string format) {
            return base.Channel.CreateFeedForUserAndFormat(userName, format);
        }
        
        public System.ServiceModel.Syndication.SyndicationFeedFormatter CreateFeedForUser(string userName) {
            return base.Channel.CreateFeedForUser(userName);
        }
    }
}
