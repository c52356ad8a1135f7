/*
 * Stand-in for the Analysis Services server behind ADOMD.NET: the schema rowsets, computed from
 * the cubes of the cube file and narrowed by restrictions as the server does. A restriction on a
 * column keeps the rows equal to its value (ignoring case); X_VISIBILITY is a mask over the
 * X_IS_VISIBLE column (1 visible, 2 hidden, without it visible rows only); HIERARCHY_ORIGIN is a
 * mask over the origin bits; TREE_OP with MEMBER_UNIQUE_NAME picks the members related to that
 * member (1 children, 2 siblings, 4 parent, 8 itself, 16 descendants, 32 ancestors).
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Builds the schema rowsets.
    /// </summary>
    internal static class SchemaRowsets
    {
        /// <summary>
        /// Builds the named rowset over every cube, then applies the restrictions.
        /// </summary>
        internal static DataTable Build(IEnumerable<CubeDef> cubes, string catalog, string schemaName, AdomdRestrictionCollection restrictions)
        {
            DataTable table;
            switch (schemaName)
            {
                // Only these nine rowsets are served; any other name, including ones the server
                // answers such as MDSCHEMA_CUBES or DBSCHEMA_CATALOGS, ends at the default branch
                // and throws ArgumentException in this stub.
                case "MDSCHEMA_DIMENSIONS":
                    table = Table(schemaName, "CUBE_NAME", "DIMENSION_NAME", "DIMENSION_UNIQUE_NAME", "DIMENSION_CAPTION", "DIMENSION_TYPE:int", "DESCRIPTION", "DIMENSION_IS_VISIBLE:bool");
                    foreach (CubeDef cube in cubes)
                    {
                        foreach (Dimension dimension in cube.Dimensions)
                        {
                            table.Rows.Add(catalog, cube.Name, dimension.Name, dimension.UniqueName, dimension.Caption, (int)dimension.DimensionType, dimension.Description, dimension.Visible);
                        }
                    }

                    break;
                case "MDSCHEMA_HIERARCHIES":
                    table = Table(schemaName, "CUBE_NAME", "DIMENSION_UNIQUE_NAME", "HIERARCHY_NAME", "HIERARCHY_UNIQUE_NAME", "HIERARCHY_CAPTION", "DIMENSION_TYPE:int", "HIERARCHY_CARDINALITY:int", "DEFAULT_MEMBER", "ALL_MEMBER", "DESCRIPTION", "HIERARCHY_ORIGIN:int", "HIERARCHY_DISPLAY_FOLDER", "HIERARCHY_IS_VISIBLE:bool");
                    foreach (CubeDef cube in cubes)
                    {
                        foreach (Hierarchy hierarchy in cube.Dimensions.SelectMany(dimension => dimension.Hierarchies))
                        {
                            table.Rows.Add(catalog, cube.Name, hierarchy.ParentDimension.UniqueName, hierarchy.Name, hierarchy.UniqueName, hierarchy.Caption,
                                (int)hierarchy.ParentDimension.DimensionType, hierarchy.AllMembers.Count(), hierarchy.DefaultMember,
                                hierarchy.AllMember == null ? null : hierarchy.AllMember.UniqueName, hierarchy.Description, (int)hierarchy.HierarchyOrigin,
                                hierarchy.DisplayFolder, hierarchy.Visible);
                        }
                    }

                    break;
                case "MDSCHEMA_LEVELS":
                    table = Table(schemaName, "CUBE_NAME", "DIMENSION_UNIQUE_NAME", "HIERARCHY_UNIQUE_NAME", "LEVEL_NAME", "LEVEL_UNIQUE_NAME", "LEVEL_CAPTION", "LEVEL_NUMBER:int", "LEVEL_CARDINALITY:int", "LEVEL_TYPE:int", "DESCRIPTION", "LEVEL_ATTRIBUTE_HIERARCHY_NAME", "LEVEL_NAME_SQL_COLUMN_NAME", "LEVEL_IS_VISIBLE:bool");
                    foreach (CubeDef cube in cubes)
                    {
                        foreach (Level level in cube.Dimensions.SelectMany(dimension => dimension.Hierarchies).SelectMany(hierarchy => hierarchy.Levels))
                        {
                            // The level's DESCRIPTION is always an empty string in this stub,
                            // whereas the server's MDSCHEMA_LEVELS reports the level's description
                            // there.
                            table.Rows.Add(catalog, cube.Name, level.ParentHierarchy.ParentDimension.UniqueName, level.ParentHierarchy.UniqueName, level.Name, level.UniqueName,
                                level.Caption, level.LevelNumber, (int)level.MemberCount, (int)level.LevelType, string.Empty,
                                level.Properties["LEVEL_ATTRIBUTE_HIERARCHY_NAME"].Value, level.Properties["LEVEL_NAME_SQL_COLUMN_NAME"].Value, level.Visible);
                        }
                    }

                    break;
                case "MDSCHEMA_MEASURES":
                    table = Table(schemaName, "CUBE_NAME", "MEASURE_NAME", "MEASURE_UNIQUE_NAME", "MEASURE_CAPTION", "MEASURE_AGGREGATOR:int", "DATA_TYPE:int", "NUMERIC_PRECISION:int", "NUMERIC_SCALE:int", "MEASURE_UNITS", "DESCRIPTION", "EXPRESSION", "MEASURE_IS_VISIBLE:bool", "MEASUREGROUP_NAME", "MEASURE_DISPLAY_FOLDER", "DEFAULT_FORMAT_STRING");
                    foreach (CubeDef cube in cubes)
                    {
                        foreach (Measure measure in cube.Measures)
                        {
                            table.Rows.Add(catalog, cube.Name, measure.Name, measure.UniqueName, measure.Caption, measure.Aggregator, measure.DataType, measure.Precision, measure.Scale,
                                measure.Units, measure.Description, measure.Expression, measure.Visible, measure.MeasureGroup, measure.DisplayFolder, measure.FormatString);
                        }
                    }

                    break;
                case "MDSCHEMA_MEASUREGROUPS":
                    table = Table(schemaName, "CUBE_NAME", "MEASUREGROUP_NAME", "DESCRIPTION", "MEASUREGROUP_CAPTION");
                    foreach (CubeDef cube in cubes)
                    {
                        foreach (var group in cube.Element.Elements("measureGroup"))
                        {
                            string name = CubeXml.Attr(group, "name", null);
                            table.Rows.Add(catalog, cube.Name, name, CubeXml.Attr(group, "description", string.Empty), CubeXml.Attr(group, "caption", name));
                        }
                    }

                    break;
                case "MDSCHEMA_MEASUREGROUP_DIMENSIONS":
                    table = Table(schemaName, "CUBE_NAME", "MEASUREGROUP_NAME", "DIMENSION_UNIQUE_NAME");
                    foreach (CubeDef cube in cubes)
                    {
                        foreach (var group in cube.Element.Elements("measureGroup"))
                        {
                            foreach (string dimension in CubeXml.Attr(group, "dimensions", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                table.Rows.Add(catalog, cube.Name, CubeXml.Attr(group, "name", null), CubeXml.Bracket(dimension.Trim()));
                            }
                        }
                    }

                    break;
                case "MDSCHEMA_KPIS":
                    table = Table(schemaName, "CUBE_NAME", "MEASUREGROUP_NAME", "KPI_NAME", "KPI_CAPTION", "KPI_DESCRIPTION", "KPI_DISPLAY_FOLDER", "KPI_VALUE", "KPI_GOAL", "KPI_STATUS", "KPI_TREND", "KPI_STATUS_GRAPHIC", "KPI_TREND_GRAPHIC", "KPI_WEIGHT");
                    foreach (CubeDef cube in cubes)
                    {
                        foreach (Kpi kpi in cube.Kpis)
                        {
                            table.Rows.Add(catalog, cube.Name, kpi.MeasureGroup, kpi.Name, CubeXml.Attr(kpi.Element, "caption", kpi.Name), CubeXml.Attr(kpi.Element, "description", string.Empty),
                                CubeXml.Attr(kpi.Element, "folder", string.Empty), CubeXml.Attr(kpi.Element, "value", string.Empty), CubeXml.Attr(kpi.Element, "goal", string.Empty),
                                CubeXml.Attr(kpi.Element, "status", string.Empty), CubeXml.Attr(kpi.Element, "trend", string.Empty), CubeXml.Attr(kpi.Element, "statusGraphic", string.Empty),
                                CubeXml.Attr(kpi.Element, "trendGraphic", string.Empty), CubeXml.Attr(kpi.Element, "weight", string.Empty));
                        }
                    }

                    break;
                case "MDSCHEMA_SETS":
                    table = Table(schemaName, "CUBE_NAME", "SET_NAME", "SET_CAPTION", "DESCRIPTION", "EXPRESSION", "SET_DISPLAY_FOLDER");
                    foreach (CubeDef cube in cubes)
                    {
                        foreach (NamedSet set in cube.NamedSets)
                        {
                            table.Rows.Add(catalog, cube.Name, set.Name, CubeXml.Attr(set.Element, "caption", set.Name), CubeXml.Attr(set.Element, "description", string.Empty),
                                CubeXml.Attr(set.Element, "expression", string.Empty), CubeXml.Attr(set.Element, "folder", string.Empty));
                        }
                    }

                    break;
                case "MDSCHEMA_MEMBERS":
                    table = Table(schemaName, "CUBE_NAME", "DIMENSION_UNIQUE_NAME", "HIERARCHY_UNIQUE_NAME", "LEVEL_UNIQUE_NAME", "LEVEL_NUMBER:int", "MEMBER_NAME", "MEMBER_UNIQUE_NAME", "MEMBER_CAPTION", "CHILDREN_CARDINALITY:int", "PARENT_LEVEL:int", "PARENT_UNIQUE_NAME");
                    foreach (CubeDef cube in cubes)
                    {
                        foreach (Member member in cube.Dimensions.SelectMany(dimension => dimension.Hierarchies).SelectMany(hierarchy => hierarchy.AllMembers))
                        {
                            Level level = member.ParentLevel;
                            table.Rows.Add(catalog, cube.Name, level.ParentHierarchy.ParentDimension.UniqueName, level.ParentHierarchy.UniqueName, level.UniqueName, level.LevelNumber,
                                member.Name, member.UniqueName, member.Caption, (int)member.ChildCount,
                                member.Parent == null ? (object)DBNull.Value : member.Parent.LevelDepth, member.Parent == null ? null : member.Parent.UniqueName);
                        }
                    }

                    break;
                default:
                    throw new ArgumentException("The stand-in serves no schema rowset named '" + schemaName + "'.", "schemaName");
            }

            Restrict(table, restrictions ?? new AdomdRestrictionCollection());
            return table;
        }

        /// <summary>
        /// Creates an empty rowset table with CATALOG_NAME and the given columns, each a name
        /// with an optional ":int" or ":bool" type (string otherwise).
        /// </summary>
        private static DataTable Table(string name, params string[] columns)
        {
            var table = new DataTable(name);
            // Each rowset gets CATALOG_NAME and only the listed columns, fewer than the server
            // returns (it also has columns such as SCHEMA_NAME). Reading such a column from a row
            // throws ArgumentException, and so does a restriction on it, through CheckColumn.
            table.Columns.Add("CATALOG_NAME", typeof(string));
            foreach (string column in columns)
            {
                string[] parts = column.Split(':');
                table.Columns.Add(parts[0], parts.Length == 1 ? typeof(string) : parts[1] == "int" ? typeof(int) : typeof(bool));
            }

            return table;
        }

        /// <summary>
        /// Removes the rows that a restriction excludes.
        /// </summary>
        private static void Restrict(DataTable table, AdomdRestrictionCollection restrictions)
        {
            var keep = new List<Func<DataRow, bool>>();
            foreach (AdomdRestriction restriction in restrictions)
            {
                string name = restriction.Name;
                string value = Convert.ToString(restriction.Value, CultureInfo.InvariantCulture);
                if (name.EndsWith("_VISIBILITY", StringComparison.Ordinal))
                {
                    string column = name.Replace("_VISIBILITY", "_IS_VISIBLE");
                    CheckColumn(table, column, name);
                    long mask = long.Parse(value, CultureInfo.InvariantCulture);
                    keep.Add(row => (mask & ((bool)row[column] ? 1 : 2)) != 0);
                }
                else if (name == "HIERARCHY_ORIGIN")
                {
                    CheckColumn(table, name, name);
                    long mask = long.Parse(value, CultureInfo.InvariantCulture);
                    keep.Add(row => (mask & (int)row[name]) != 0);
                }
                else if (name == "TREE_OP")
                {
                    keep.Add(TreeOperation(table, restrictions, int.Parse(value, CultureInfo.InvariantCulture)));
                }
                else if (name == "MEMBER_UNIQUE_NAME" && restrictions.Any(other => other.Name == "TREE_OP"))
                {
                    continue;
                }
                else
                {
                    CheckColumn(table, name, name);
                    keep.Add(row => string.Equals(Convert.ToString(row[name], CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase));
                }
            }

            // Without a visibility restriction the server returns the visible rows only.
            foreach (DataColumn column in table.Columns.Cast<DataColumn>().Where(column => column.ColumnName.EndsWith("_IS_VISIBLE", StringComparison.Ordinal)).ToList())
            {
                string name = column.ColumnName.Replace("_IS_VISIBLE", "_VISIBILITY");
                if (!restrictions.Any(restriction => restriction.Name == name))
                {
                    keep.Add(row => (bool)row[column]);
                }
            }

            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(row => !keep.All(test => test(row))).ToList())
            {
                table.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Returns the test of TREE_OP: the members that stand in the asked relations to the member
        /// named by MEMBER_UNIQUE_NAME.
        /// </summary>
        private static Func<DataRow, bool> TreeOperation(DataTable table, AdomdRestrictionCollection restrictions, int operation)
        {
            AdomdRestriction memberRestriction = restrictions.FirstOrDefault(restriction => restriction.Name == "MEMBER_UNIQUE_NAME");
            if (memberRestriction == null)
            {
                throw new ArgumentException("TREE_OP needs a MEMBER_UNIQUE_NAME restriction.");
            }

            CheckColumn(table, "PARENT_UNIQUE_NAME", "TREE_OP");
            var parents = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in table.Rows)
            {
                parents[(string)row["MEMBER_UNIQUE_NAME"]] = row["PARENT_UNIQUE_NAME"] as string;
            }

            string member = Convert.ToString(memberRestriction.Value, CultureInfo.InvariantCulture);
            string memberParent;
            parents.TryGetValue(member, out memberParent);
            Func<string, string, bool> isAncestor = (ancestor, of) =>
            {
                for (string current = parents.ContainsKey(of) ? parents[of] : null; current != null; current = parents.ContainsKey(current) ? parents[current] : null)
                {
                    if (string.Equals(current, ancestor, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            };

            return row =>
            {
                string name = (string)row["MEMBER_UNIQUE_NAME"];
                string parent = row["PARENT_UNIQUE_NAME"] as string;
                bool self = string.Equals(name, member, StringComparison.OrdinalIgnoreCase);
                return ((operation & 8) != 0 && self)
                    || ((operation & 1) != 0 && string.Equals(parent, member, StringComparison.OrdinalIgnoreCase))
                    || ((operation & 2) != 0 && !self && memberParent != null && string.Equals(parent, memberParent, StringComparison.OrdinalIgnoreCase))
                    || ((operation & 4) != 0 && string.Equals(name, memberParent, StringComparison.OrdinalIgnoreCase))
                    || ((operation & 16) != 0 && isAncestor(member, name))
                    || ((operation & 32) != 0 && isAncestor(name, member));
            };
        }

        /// <summary>
        /// Throws when the rowset has no column for a restriction, as the server refuses it.
        /// </summary>
        private static void CheckColumn(DataTable table, string column, string restriction)
        {
            if (!table.Columns.Contains(column))
            {
                throw new ArgumentException("The rowset " + table.TableName + " takes no restriction " + restriction + ".");
            }
        }
    }
}
