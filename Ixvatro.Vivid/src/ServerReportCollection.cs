/*
 * Keeps the reports received from the server in an observable list and in several lookup
 * dictionaries, so a report can be found by author, granted user, tag, role, organization, id or
 * version group. AddReport is the only method that fills the indexes. It files the report in every
 * dictionary first and calls the inherited Add last. The NamedEntity indexer dispatches on the
 * entity's runtime type to the typed indexers. Version groups are exposed as NestedReports values,
 * one per base report id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixvatro.Vivid.DataContracts;

namespace Ixvatro.Vivid
{
    public class ServerReportCollection : ObservableCollection<Report>
    {
        #region Fields

        private readonly Dictionary<User, List<Report>> _byAuthor = new Dictionary<User, List<Report>>();
        private readonly Dictionary<User, List<Report>> _byUser = new Dictionary<User, List<Report>>();
        private readonly Dictionary<Tag, List<Report>> _byTag = new Dictionary<Tag, List<Report>>();
        private readonly Dictionary<Organization, List<Report>> _byOrganization = new Dictionary<Organization, List<Report>>();
        private readonly Dictionary<Role, List<Report>> _byRole = new Dictionary<Role, List<Report>>();
        /// <summary>
        /// Keyed by ReportID. Adding a report with an id already present replaces the entry here,
        /// while the list indexes keep both reports.
        /// </summary>
        private readonly Dictionary<int, Report> _byReportId = new Dictionary<int, Report>();
        /// <summary>
        /// Version groups are keyed by BaseReportID, or by ReportID when BaseReportID is -1, so
        /// every version of a report lands in the same NestedReports.
        /// </summary>
        private readonly Dictionary<int, NestedReports> _byReportBaseId = new Dictionary<int, NestedReports>();

        #endregion Fields

        #region Methods

        #region Public Methods

        /// <summary>
        /// Nothing checks for duplicates, so adding the same report twice puts it twice in every
        /// list index and in the collection. Author and each tag, role, organization and user
        /// become dictionary keys, so a null key makes the Dictionary throw ArgumentNullException.
        /// </summary>
        public void AddReport(Report report)
        {
            List<Report> authorReports;
            var authorExists = _byAuthor.TryGetValue(report.Author, out authorReports);
            // A key that is present but maps to a null list is treated like a missing key and gets
            // a fresh list.
            if (!authorExists || authorReports == null)
            {
                authorReports = new List<Report>();
                _byAuthor[report.Author] = authorReports;
            }
            authorReports.Add(report);

            _byReportId[report.ReportID] = report;

            AddReportToNestedReportsList(report);

            List<Report> tagReports;
            // Add to Tags
            foreach (var t in report.Tags)
            {
                var tagExists = _byTag.TryGetValue(t, out tagReports);
                if (!tagExists || tagReports == null)
                {
                    tagReports = new List<Report>();
                    _byTag[t] = tagReports;
                }
                tagReports.Add(report);
            }

            List<Report> roleReports;
            // Add to Roles
            foreach (var r in report.Roles)
            {
                var roleExists = _byRole.TryGetValue(r, out roleReports);
                if (!roleExists || roleReports == null)
                {
                    roleReports = new List<Report>();
                    _byRole[r] = roleReports;
                }
                roleReports.Add(report);
            }

            List<Report> orgReports;
            // Add to Organizations
            foreach (var o in report.Organizations)
            {
                var orgExists = _byOrganization.TryGetValue(o, out orgReports);
                if (!orgExists || orgReports == null)
                {
                    orgReports = new List<Report>();
                    _byOrganization[o] = orgReports;
                }
                orgReports.Add(report);
            }

            List<Report> userReports;
            // Add to Users
            foreach (var u in report.Users)
            {
                var userExists = _byUser.TryGetValue(u, out userReports);
                if (!userExists || userReports == null)
                {
                    userReports = new List<Report>();
                    _byUser[u] = userReports;
                }
                userReports.Add(report);
            }

            // Add runs last, so CollectionChanged listeners fire only after every index already
            // contains the report.
            Add(report);
        }

        private void AddReportToNestedReportsList(Report report)
        {
            // Example: report 7 with BaseReportID -1 opens group 7, and report 12 with
            // BaseReportID 7 then joins group 7.
            var groupId = report.BaseReportID == -1 ? report.ReportID : report.BaseReportID;

            NestedReports nestedReport;
            if (!_byReportBaseId.TryGetValue(groupId, out nestedReport))
            {
                // The first report seen for a key becomes the group's main report with nothing to
                // compare against.
                nestedReport = new NestedReports(report);
                _byReportBaseId[groupId] = nestedReport;
                return;
            }

            // if this report is newer than the old top level report, use this one as the new top level, and re-add the old top level as a sub report.
            if (report.LastModifiedDate > nestedReport.MainReport.LastModifiedDate)
            {
                nestedReport.AddNewTopLevelReport(report);
            }
            else
            { // otherwise, just add it as a sub report
                // Because the date comparison is strict, a report whose LastModifiedDate equals
                // the main report's lands here and the earlier report stays on top.
                nestedReport.AddNewSubReport(report);
            }

        }

        private static void AddReportToLookup(Dictionary<string, List<Report>> lookupDict, Report report, string tag)
        {
            if (tag == null)
            {
                return;
            }

            List<Report> tagReports;
            var tagExists = lookupDict.TryGetValue(tag, out tagReports);
            if (!tagExists || tagReports == null)
            {
                tagReports = new List<Report>();
                lookupDict.Add(tag, tagReports);
            }
            tagReports.Add(report);

        }

        /// <summary>
        /// Get all reports based on NamedEntitiy object (User, Role, Tag, Organization)
        /// </summary>
        /// <param name="entity">NamedEntitiy object</param>
        /// <returns>Arry of reports</returns>
        public List<Report> this[NamedEntity entity]
        {
            get
            {
                // A null entity or an unrecognised subtype falls through every cast and gets a new
                // empty list rather than null. User is tested first, so a user lookup through this
                // indexer also includes the reports that user authored.
                var user = entity as User;
                if (user != null)
                {
                    return this[user];
                }
              
                var organization = entity as Organization;
                if (organization != null)
                {
                    return this[organization];
                }

                var tag = entity as Tag;
                if (tag != null)
                {
                    return this[tag];
                }

                var role = entity as Role;
                if (role != null)
                {
                    return this[role];
                }

                return new List<Report>();
            }
        }

        public List<Report> this[User user]
        {
            get
            {
                // Unlike the other indexers, a null user returns null rather than an empty list.
                if (user == null) return null;

                // Get all reports that this user has access to
                List<Report> userReports;
                var result = _byUser.TryGetValue(user, out userReports);
                // A user with no granted reports starts from a new empty list, so their authored
                // reports still come back.
                userReports = result ? new List<Report>(userReports) : new List<Report>();

                // Add all reports authored by this user
                if (_byAuthor.ContainsKey(user))
                {
                    foreach (var rp in _byAuthor[user])
                    {
                        // Contains keeps a report that both grants access to the user and names
                        // them as author from appearing twice. Example: granted 3 and 5, authored
                        // 5 and 9, gives 3, 5, 9.
                        if (!userReports.Contains(rp))
                        {
                            userReports.Add(rp);
                        }
                    }
                }

                return userReports;
            }
        }
        public List<Report> this[Organization organization]
        {
            get
            {
                List<Report> orgReports;
                // A null organization goes straight to TryGetValue, which throws
                // ArgumentNullException. A known key returns the list held in the index itself.
                // The Tag and Role indexers behave the same way.
                var result = _byOrganization.TryGetValue(organization, out orgReports);
                return result ? orgReports : new List<Report>();
            }
        }
        public List<Report> this[Tag tag]
        {
            get
            {
                List<Report> tagReports;
                var result = _byTag.TryGetValue(tag, out tagReports);
                return result ? tagReports : new List<Report>();
            }
        }
        public List<Report> this[Role role]
        {
            get
            {
                List<Report> roleReports;
                var result = _byRole.TryGetValue(role, out roleReports);
                return result ? roleReports : new List<Report>();
            }
        }

        public List<Tag> TagsWithReports
        {
            get
            {
                // ToList takes a snapshot of the keys, so tags added by later AddReport calls do
                // not appear in a list already returned.
                return _byTag.Keys.ToList();
            }
        }
        public List<Role> RolesWithReports
        {
            get
            {
                return _byRole.Keys.ToList();
            }
        }
        public List<Organization> OrganizationsWithReports
        {
            get
            {
                return _byOrganization.Keys.ToList();
            }
        }

        public Dictionary<int, NestedReports>.ValueCollection TopLevelNestedReports
        {
            get
            {
                // This is a live view of the dictionary, with one entry per version group.
                // Enumerating it while AddReport opens a new group throws
                // InvalidOperationException.
                return _byReportBaseId.Values;
            }
        }
        #endregion Public Methods
        #endregion Methods
    }
}
