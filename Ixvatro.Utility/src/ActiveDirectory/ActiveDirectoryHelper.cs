/*
 * Asks the directory service (Active Directory) for users' names. An account name DOMAIN\login is
 * looked up by its login (sAMAccountName) in the directory of DOMAIN, or of the current domain when
 * none is given, and its first (givenName), last (sn) and full (displayName, else cn) names are
 * read. Where no directory answers or the account is not found, the names are null. The current
 * user's account name comes from the operating system.
 */
using System;
using System.DirectoryServices;

namespace Ixvatro.Utility.ActiveDirectory
{
    /// <summary>
    /// Looks up users' names in the directory.
    /// </summary>
    public static class ActiveDirectoryHelper
    {
        /// <summary>
        /// The account name of the current user, DOMAIN\login.
        /// </summary>
        public static string GetUserName()
        {
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>
        /// The full name of the current user, or null when the directory does not know them.
        /// </summary>
        public static string GetFullName()
        {
            return FindName(GetUserName());
        }

        /// <summary>
        /// The full name (displayName, else cn) of the account, or null when it is not found.
        /// </summary>
        public static string FindName(string userName)
        {
            SearchResult entry = Find(userName);
            return entry == null ? null : Read(entry, "displayName") ?? Read(entry, "cn");
        }

        /// <summary>
        /// The first name of the account, or null when it is not found.
        /// </summary>
        public static string FindFirstName(string userName)
        {
            SearchResult entry = Find(userName);
            return entry == null ? null : Read(entry, "givenName");
        }

        /// <summary>
        /// The last name of the account, or null when it is not found.
        /// </summary>
        public static string FindLastName(string userName)
        {
            SearchResult entry = Find(userName);
            return entry == null ? null : Read(entry, "sn");
        }

        /// <summary>
        /// The directory entry of the user whose login is the part of userName after the last
        /// backslash, or null when no directory answers or no such user is found.
        /// </summary>
        private static SearchResult Find(string userName)
        {
            if (userName == null)
            {
                return null;
            }

            int separator = userName.LastIndexOf('\\');
            string domain = separator > 0 ? userName.Substring(0, separator) : null;
            // The login is escaped as a filter value, so that \ * ( ) match themselves.
            string login = userName.Substring(separator + 1).Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29");
            try
            {
                using (DirectoryEntry root = domain == null ? new DirectoryEntry() : new DirectoryEntry("LDAP://" + domain))
                using (var searcher = new DirectorySearcher(root, "(&(objectCategory=person)(objectClass=user)(sAMAccountName=" + login + "))", new[] { "givenName", "sn", "displayName", "cn" }))
                {
                    return searcher.FindOne();
                }
            }
            catch (Exception)
            {
                // No directory answers: the client throws COMException on Windows and Novell's
                // LdapException under Mono.
                return null;
            }
        }

        private static string Read(SearchResult entry, string propertyName)
        {
            ResultPropertyValueCollection values = entry.Properties[propertyName];
            return values.Count == 0 ? null : values[0] as string;
        }
    }
}
