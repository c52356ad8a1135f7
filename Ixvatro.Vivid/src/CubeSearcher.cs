/*
 * Searches a cube's metadata for the ribbon's search box. In the field list scope it looks at the
 * captions of measures, dimensions, hierarchies and levels and the names of KPIs and named sets; in
 * the dimension data scope at the captions of the members of every level, and, when asked, at
 * their names, the key property that may differ from the caption. A folder name limits the dimension data search to the hierarchy with that unique name or
 * caption. A caption matches when it contains the search text, or, for an exact match search,
 * equals it; case is ignored either way.
 */
namespace Ixvatro.Vivid
{
    using System;
    using System.Collections.Generic;
    using Microsoft.AnalysisServices.AdomdClient;

    /// <summary>
    /// Finds the cube items whose captions match a search text.
    /// </summary>
    public class CubeSearcher
    {
        private readonly CubeDef _cube;
        private readonly CubeSearchScope _scope;
        private readonly string _terms;
        private readonly bool _exactMatch;
        private readonly bool _searchMemberProperties;
        private readonly string _folder;

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeSearcher"/> class.
        /// </summary>
        /// <param name="cube">The cube to search.</param>
        /// <param name="scope">The field list or the dimension data.</param>
        /// <param name="terms">The text to look for.</param>
        /// <param name="exactMatch">True when a caption must equal the text rather than contain it.</param>
        /// <param name="searchMemberProperties">True when member names (their key property) are searched too.</param>
        /// <param name="folder">The unique name or caption of the only hierarchy to search, or null for all.</param>
        public CubeSearcher(CubeDef cube, CubeSearchScope scope, string terms, bool exactMatch, bool searchMemberProperties, string folder)
        {
            _cube = cube;
            _scope = scope;
            _terms = terms;
            _exactMatch = exactMatch;
            _searchMemberProperties = searchMemberProperties;
            _folder = folder;
        }

        /// <summary>
        /// Runs the search and returns the matches in cube order.
        /// </summary>
        public List<CubeSearchMatch> Search()
        {
            var matches = new List<CubeSearchMatch>();
            if (_scope == CubeSearchScope.FieldList)
            {
                SearchFieldList(matches);
            }
            else
            {
                SearchDimensionData(matches);
            }

            return matches;
        }

        private void SearchFieldList(List<CubeSearchMatch> matches)
        {
            foreach (Measure measure in _cube.Measures)
            {
                if (IsMatch(measure.Caption))
                {
                    matches.Add(new CubeSearchMatch(measure.Caption, measure.UniqueName, string.Empty, string.Empty, "Measure"));
                }
            }

            foreach (Dimension dimension in _cube.Dimensions)
            {
                if (IsMatch(dimension.Caption))
                {
                    matches.Add(new CubeSearchMatch(dimension.Caption, dimension.UniqueName, dimension.Description, string.Empty, "Dimension"));
                }

                foreach (Hierarchy hierarchy in dimension.Hierarchies)
                {
                    if (IsMatch(hierarchy.Caption))
                    {
                        matches.Add(new CubeSearchMatch(hierarchy.Caption, hierarchy.UniqueName, hierarchy.Description, hierarchy.DisplayFolder,
                            hierarchy.HierarchyOrigin == HierarchyOrigin.AttributeHierarchy ? "Attribute" : "Hierarchy"));
                    }

                    foreach (Level level in hierarchy.Levels)
                    {
                        if (IsMatch(level.Caption))
                        {
                            matches.Add(new CubeSearchMatch(level.Caption, level.UniqueName, string.Empty, hierarchy.Caption, "Level"));
                        }
                    }
                }
            }

            foreach (Kpi kpi in _cube.Kpis)
            {
                if (IsMatch(kpi.Name))
                {
                    // A KPI's value is reached through the measure named after it.
                    matches.Add(new CubeSearchMatch(kpi.Name, "[Measures].[" + kpi.Name + "]", string.Empty, string.Empty, "KPI"));
                }
            }

            foreach (NamedSet namedSet in _cube.NamedSets)
            {
                if (IsMatch(namedSet.Name))
                {
                    matches.Add(new CubeSearchMatch(namedSet.Name, "[" + namedSet.Name + "]", string.Empty, string.Empty, "Named Set"));
                }
            }
        }

        private void SearchDimensionData(List<CubeSearchMatch> matches)
        {
            foreach (Dimension dimension in _cube.Dimensions)
            {
                foreach (Hierarchy hierarchy in dimension.Hierarchies)
                {
                    if (_folder != null && _folder != hierarchy.UniqueName && _folder != hierarchy.Caption)
                    {
                        continue;
                    }

                    foreach (Level level in hierarchy.Levels)
                    {
                        foreach (Member member in AllMembers(level))
                        {
                            if (IsMatch(member.Caption))
                            {
                                matches.Add(new CubeSearchMatch(member.Caption, member.UniqueName, string.Empty, hierarchy.Caption, "Member"));
                            }
                            else if (_searchMemberProperties && IsMatch(member.Name))
                            {
                                // The member's name is its key property, which may differ from
                                // the caption shown.
                                matches.Add(new CubeSearchMatch(member.Caption, member.UniqueName, string.Empty, hierarchy.Caption, "Property"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a level's members a page at a time, until a page comes back short.
        /// </summary>
        private static IEnumerable<Member> AllMembers(Level level)
        {
            const long pageSize = 1000;
            for (long start = 0; ; start += pageSize)
            {
                int count = 0;
                foreach (Member member in level.GetMembers(start, pageSize))
                {
                    count++;
                    yield return member;
                }

                if (count < pageSize)
                {
                    yield break;
                }
            }
        }

        private bool IsMatch(string caption)
        {
            if (string.IsNullOrEmpty(caption))
            {
                return false;
            }

            return _exactMatch
                ? string.Equals(caption, _terms, StringComparison.OrdinalIgnoreCase)
                : caption.IndexOf(_terms, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
