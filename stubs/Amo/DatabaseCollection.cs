/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): the databases
 * of a server, found by name.
 */
namespace Microsoft.AnalysisServices
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// A read-only list of databases.
    /// </summary>
    public sealed class DatabaseCollection : ReadOnlyCollection<Database>
    {
        /// <summary>
        /// Wraps the given databases.
        /// </summary>
        internal DatabaseCollection(IList<Database> databases)
            : base(databases)
        {
        }

        /// <summary>
        /// Returns the database with the given name (ignoring case), or null when there is none.
        /// </summary>
        public Database FindByName(string name)
        {
            return this.FirstOrDefault(database => string.Equals(database.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
