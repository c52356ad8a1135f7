/*
 * STAND-IN for the report service (IVividService and INewsfeedService, a WCF server that can't be
 * had here). A small working in-memory service: it keeps users, roles, organizations, tags,
 * visualizers, reports with their workbook bytes and revisions, the denied capabilities of each
 * user and geographic locations, and answers each operation from them. The
 * caller whose requests it serves is the user named by CurrentUserName, as the real service would
 * take it from the caller's Windows identity; it knows that account from its first call.
 * Administrators are the members of the role named by AdministratorRoleName, super analysts those
 * of SuperAnalystRoleName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Syndication;
using Ixvatro.Vivid.DataContracts;
using Vivid.VividService;

namespace Ixvatro.Vivid.Server
{
    /// <summary>
    /// The in-memory report service; one instance serves every call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class VividServerStore : IVividService, INewsfeedService
    {
        private readonly List<User> _users = new List<User>();
        private readonly List<Role> _roles = new List<Role>();
        private readonly List<Organization> _organizations = new List<Organization>();
        private readonly List<Tag> _tags = new List<Tag>();
        private readonly List<Visualizer> _visualizers = new List<Visualizer>();
        /// <summary>
        /// Every stored revision; the revisions of one report share its ReportID.
        /// </summary>
        private readonly List<Report> _revisions = new List<Report>();
        private readonly Dictionary<string, CapabilitiesMatrix> _capabilities = new Dictionary<string, CapabilitiesMatrix>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, GeographicLocationMapping> _locations = new Dictionary<string, GeographicLocationMapping>(StringComparer.OrdinalIgnoreCase);
        private int _nextId = 1;

        /// <summary>
        /// User name of the caller that the service answers for.
        /// </summary>
        public string CurrentUserName { get; set; }

        /// <summary>
        /// Name of the role whose members are administrators.
        /// </summary>
        public string AdministratorRoleName { get; set; }

        /// <summary>
        /// Name of the role whose members are super analysts.
        /// </summary>
        public string SuperAnalystRoleName { get; set; }

        public VividServerStore()
        {
            AdministratorRoleName = "Administrators";
            SuperAnalystRoleName = "Super Analysts";
        }

        #region Filling the store

        /// <summary>
        /// Stores a user, giving it an id.
        /// </summary>
        public User AddUser(string userName, string firstName, string lastName)
        {
            var user = new User { UserID = _nextId++, UserName = userName, FirstName = firstName, LastName = lastName, Name = userName };
            _users.Add(user);
            return user;
        }

        /// <summary>
        /// Stores a role, giving it an id.
        /// </summary>
        public Role AddRole(string name)
        {
            var role = new Role { RoleID = _nextId++, Name = name };
            _roles.Add(role);
            return role;
        }

        /// <summary>
        /// Stores an organization, giving it an id.
        /// </summary>
        public Organization AddOrganization(string name)
        {
            var organization = new Organization { OrganizationID = _nextId++, Name = name };
            _organizations.Add(organization);
            return organization;
        }

        /// <summary>
        /// Denies an asset to a user; GetCapabilitiesMatrix hands the user's denials back.
        /// </summary>
        public void Deny(string userName, CapabilitiesAsset asset)
        {
            CapabilitiesMatrix matrix;
            if (!_capabilities.TryGetValue(userName, out matrix))
                _capabilities[userName] = matrix = new CapabilitiesMatrix();
            matrix.DeniedAssets.Add(asset);
        }

        /// <summary>
        /// Stores the location that geocoding answers for a place name.
        /// </summary>
        public void AddLocation(GeographicLocationMapping location)
        {
            _locations[location.Name] = location;
        }

        #endregion

        #region Users, roles and organizations

        /// <summary>
        /// The caller; an account the service does not know yet is stored at its first call, by
        /// account name, as Join stores a user found in the directory.
        /// </summary>
        public User GetMe()
        {
            return _users.FirstOrDefault(u => string.Equals(u.UserName, CurrentUserName, StringComparison.OrdinalIgnoreCase))
                ?? AddUser(CurrentUserName, null, null);
        }

        public ObservableCollection<Role> GetAllServerRoles()
        {
            return new ObservableCollection<Role>(_roles);
        }

        public ObservableCollection<Organization> GetAllServerOrganizations()
        {
            return new ObservableCollection<Organization>(_organizations);
        }

        public ObservableCollection<Role> GetServerRoles()
        {
            return new ObservableCollection<Role>(GetMe().Roles);
        }

        public ObservableCollection<Organization> GetServerOrganizations()
        {
            return new ObservableCollection<Organization>(GetMe().Organizations);
        }

        public ObservableCollection<User> GetUsersInRole(Role role)
        {
            return new ObservableCollection<User>(_users.Where(u => u.Roles.Contains(role)));
        }

        public ObservableCollection<User> GetUsersInOrganization(Organization organization)
        {
            return new ObservableCollection<User>(_users.Where(u => u.Organizations.Contains(organization)));
        }

        public bool IsAdmin()
        {
            return IsSpecificRole(AdministratorRoleName);
        }

        public bool IsSuperAnalyst()
        {
            return IsSpecificRole(SuperAnalystRoleName);
        }

        public bool IsSpecificRole(string role)
        {
            return GetMe().Roles.Any(r => string.Equals(r.Name, role, StringComparison.OrdinalIgnoreCase));
        }

        public bool AddUserToRole(User theUser, Role role)
        {
            return Join(theUser, role, u => u.Roles, _roles);
        }

        public bool AddUserToOrganization(User theUser, Organization organization)
        {
            return Join(theUser, organization, u => u.Organizations, _organizations);
        }

        public bool RemoveUserFromRole(User theUser, Role role)
        {
            User user = _users.FirstOrDefault(u => u.Equals(theUser));
            return user != null && user.Roles.Remove(role);
        }

        public bool RemoveUserFromOrganization(User theUser, Organization organization)
        {
            User user = _users.FirstOrDefault(u => u.Equals(theUser));
            return user != null && user.Organizations.Remove(organization);
        }

        public bool UpdateRoles(ObservableCollection<Role> roles)
        {
            Replace(_roles, roles, r => r.RoleID, r => r.RoleID = _nextId++);
            foreach (User user in _users)
                user.Roles.RemoveAll(r => !_roles.Contains(r));
            return true;
        }

        public bool UpdateOrganizations(ObservableCollection<Organization> organizations)
        {
            Replace(_organizations, organizations, o => o.OrganizationID, o => o.OrganizationID = _nextId++);
            foreach (User user in _users)
                user.Organizations.RemoveAll(o => !_organizations.Contains(o));
            return true;
        }

        public bool UpdateTags(ObservableCollection<Tag> tags)
        {
            Replace(_tags, tags, t => t.TagID, t => t.TagID = _nextId++);
            return true;
        }

        public bool UpdateVisualizers(ObservableCollection<Visualizer> visualizers)
        {
            Replace(_visualizers, visualizers, v => v.VisualizerID, v => v.VisualizerID = _nextId++);
            return true;
        }

        public ObservableCollection<Tag> GetServerTags()
        {
            return new ObservableCollection<Tag>(_tags);
        }

        public ObservableCollection<Visualizer> GetServerVisualizers()
        {
            return new ObservableCollection<Visualizer>(_visualizers);
        }

        public CapabilitiesMatrix GetCapabilitiesMatrix()
        {
            CapabilitiesMatrix matrix;
            return CurrentUserName != null && _capabilities.TryGetValue(CurrentUserName, out matrix) ? matrix : new CapabilitiesMatrix();
        }

        #endregion

        #region Reports

        public ObservableCollection<Report> GetAllServerReports()
        {
            return new ObservableCollection<Report>(Latest());
        }

        /// <summary>
        /// The reports the caller may open: its own, and those shared with it, one of its roles or
        /// one of its organizations.
        /// </summary>
        public ObservableCollection<Report> GetServerReports()
        {
            User me = GetMe();
            return new ObservableCollection<Report>(Latest().Where(r => me.Equals(r.Author) || r.Users.Contains(me)
                || r.Roles.Intersect(me.Roles).Any() || r.Organizations.Intersect(me.Organizations).Any()));
        }

        public ObservableCollection<Report> GetMyReports()
        {
            User me = GetMe();
            return new ObservableCollection<Report>(Latest().Where(r => me.Equals(r.Author)));
        }

        /// <summary>
        /// Stores a new report with its workbook; the caller becomes its author.
        /// </summary>
        public bool PublishReport(Report report)
        {
            report.ReportID = _nextId++;
            report.BaseReportID = report.ReportID;
            report.Author = GetMe();
            report.CreatedDate = report.LastModifiedDate = report.RevisionDateTime = DateTime.Now;
            _revisions.Add(report);
            return true;
        }

        /// <summary>
        /// Stores a new revision of a published report; doPurge drops its earlier revisions.
        /// </summary>
        public bool UpdateReport(Report mainReport, bool doPurge)
        {
            Report current = Latest().FirstOrDefault(r => r.ReportID == mainReport.ReportID);
            if (current == null)
                return false;
            if (doPurge)
                _revisions.RemoveAll(r => r.ReportID == mainReport.ReportID);
            mainReport.BaseReportID = current.BaseReportID;
            mainReport.Author = current.Author;
            mainReport.CreatedDate = current.CreatedDate;
            mainReport.LastModifiedDate = mainReport.RevisionDateTime = DateTime.Now;
            _revisions.Add(mainReport);
            return true;
        }

        public bool DeleteReport(Report report)
        {
            return _revisions.RemoveAll(r => r.ReportID == report.ReportID) > 0;
        }

        /// <summary>
        /// The latest revision of a report, with its workbook bytes; null where there is none.
        /// </summary>
        public Report GetFullReport(int reportID)
        {
            return Latest().FirstOrDefault(r => r.ReportID == reportID);
        }

        /// <summary>
        /// No cube field types are kept here, so none is known.
        /// </summary>
        public FieldTypeDescriptor GetCubeFieldDataType(string cube, int reportId, string fieldName)
        {
            return null;
        }

        public GeographicLocationMapping GetGeographicLocation(string name)
        {
            GeographicLocationMapping location;
            return name != null && _locations.TryGetValue(name.Trim(), out location) ? location : null;
        }

        #endregion

        #region Newsfeed

        public SyndicationFeedFormatter GetNews(string format)
        {
            return Feed("Reports", Latest(), format);
        }

        public Stream GetXlsx(string id)
        {
            Report report = GetFullReport(int.Parse(id));
            return report == null || report.Serialization == null ? null : new MemoryStream(report.Serialization.WorkbookData);
        }

        public SyndicationFeedFormatter CreateFeedForReportAndFormat(string reportId, string format)
        {
            return Feed("Report " + reportId, _revisions.Where(r => r.ReportID.ToString() == reportId), format);
        }

        public SyndicationFeedFormatter CreateFeedForReport(string reportId)
        {
            return CreateFeedForReportAndFormat(reportId, null);
        }

        public SyndicationFeedFormatter CreateFeedForUserAndFormat(string userName, string format)
        {
            return Feed(userName, Latest().Where(r => r.Author != null && string.Equals(r.Author.UserName, userName, StringComparison.OrdinalIgnoreCase)), format);
        }

        public SyndicationFeedFormatter CreateFeedForUser(string userName)
        {
            return CreateFeedForUserAndFormat(userName, null);
        }

        #endregion

        /// <summary>
        /// The newest revision of each report.
        /// </summary>
        private IEnumerable<Report> Latest()
        {
            return _revisions.GroupBy(r => r.ReportID).Select(g => g.Last());
        }

        /// <summary>
        /// Adds a user to a stored role or organization. A user the service does not know yet (as
        /// found in the directory, by account name) is stored first.
        /// </summary>
        private bool Join<T>(User theUser, T group, Func<User, List<T>> groupsOf, List<T> known)
        {
            User user = _users.FirstOrDefault(u => u.Equals(theUser))
                ?? _users.FirstOrDefault(u => string.Equals(u.UserName, theUser.UserName, StringComparison.OrdinalIgnoreCase))
                ?? AddUser(theUser.UserName, theUser.FirstName, theUser.LastName);
            if (!known.Contains(group) || groupsOf(user).Contains(group))
                return false;
            groupsOf(user).Add(known.First(g => g.Equals(group)));
            return true;
        }

        /// <summary>
        /// Makes the stored list the given one; new items (id 0) get an id.
        /// </summary>
        private static void Replace<T>(List<T> stored, IEnumerable<T> given, Func<T, int> idOf, Action<T> giveId)
        {
            stored.Clear();
            foreach (T item in given)
            {
                if (idOf(item) == 0)
                    giveId(item);
                stored.Add(item);
            }
        }

        /// <summary>
        /// A feed of reports, as Atom when asked for "atom", else as RSS.
        /// </summary>
        private static SyndicationFeedFormatter Feed(string title, IEnumerable<Report> reports, string format)
        {
            var feed = new SyndicationFeed(title, title, null,
                reports.Select(r => new SyndicationItem(r.Title, r.Description, null, r.ReportID.ToString(), r.LastModifiedDate)).ToList());
            if (string.Equals(format, "atom", StringComparison.OrdinalIgnoreCase))
                return new Atom10FeedFormatter(feed);
            return new Rss20FeedFormatter(feed);
        }
    }
}
