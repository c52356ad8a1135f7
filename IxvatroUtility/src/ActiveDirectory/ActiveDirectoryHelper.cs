/*
 * Stand-in for the directory service (Active Directory) that the add-in asks for user names. No
 * directory can be reached here, so this helper holds its own entries: it finds no one unless
 * entries are added with AddEntry. The current user's account name comes from the operating
 * system.
 */
using System;
using System.Collections.Generic;

namespace Ixvatro.Utility.ActiveDirectory
{
    /// <summary>
    /// Looks up users' names in the directory (here: in the entries it was given).
    /// </summary>
    public static class ActiveDirectoryHelper
    {
        private static readonly Dictionary<string, Tuple<string, string>> _entries = new Dictionary<string, Tuple<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Puts a user in the directory under the account name DOMAIN\login.
        /// </summary>
        public static void AddEntry(string userName, string firstName, string lastName)
        {
            lock (_entries)
            {
                _entries[userName] = Tuple.Create(firstName, lastName);
            }
        }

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
        /// The full name ("first last") of the account, or null when it is not found.
        /// </summary>
        public static string FindName(string userName)
        {
            Tuple<string, string> entry = Find(userName);
            return entry == null ? null : (entry.Item1 + " " + entry.Item2).Trim();
        }

        /// <summary>
        /// The first name of the account, or null when it is not found.
        /// </summary>
        public static string FindFirstName(string userName)
        {
            Tuple<string, string> entry = Find(userName);
            return entry == null ? null : entry.Item1;
        }

        /// <summary>
        /// The last name of the account, or null when it is not found.
        /// </summary>
        public static string FindLastName(string userName)
        {
            Tuple<string, string> entry = Find(userName);
            return entry == null ? null : entry.Item2;
        }

        private static Tuple<string, string> Find(string userName)
        {
            lock (_entries)
            {
                Tuple<string, string> entry;
                return userName != null && _entries.TryGetValue(userName, out entry) ? entry : null;
            }
        }
    }
}
