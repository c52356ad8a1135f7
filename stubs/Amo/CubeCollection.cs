/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): the cubes
 * of a database, found by name.
 */
namespace Microsoft.AnalysisServices
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// A read-only list of cubes.
    /// </summary>
    public sealed class CubeCollection : ReadOnlyCollection<Cube>
    {
        /// <summary>
        /// Wraps the given cubes.
        /// </summary>
        internal CubeCollection(IList<Cube> cubes)
            : base(cubes)
        {
        }

        /// <summary>
        /// Returns the cube with the given name (ignoring case), or null when there is none.
        /// </summary>
        public Cube FindByName(string name)
        {
            return this.FirstOrDefault(cube => string.Equals(cube.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
