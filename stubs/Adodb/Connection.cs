/*
 * Stand-in for the ADODB interop interface Connection (ActiveX Data Objects, a COM library that no
 * registry serves). The add-in only reads the connection string of the connection that a pivot
 * cache hands it, so the connection holds that string and nothing else.
 */
namespace ADODB
{
    /// <summary>
    /// A data source connection, described by its connection string.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        public string ConnectionString { get; set; }
    }
}
