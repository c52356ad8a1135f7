/*
 * The MDX language as the calculations editor's completion lists know it: the reserved words,
 * and the functions, properties and methods with the type each returns and, for properties and
 * methods, the type it follows after a dot. For example, CurrentMember follows a hierarchy and
 * gives a member, so typing "[Date].[Calendar]." offers it.
 */
namespace Ixvatro.Vivid.MdxLanguage
{
    using System.Collections.Generic;

    /// <summary>
    /// Both lists are built once by static initializers, and every access returns the same List
    /// instance. The reserved words are in alphabetical order, and the functions are in
    /// case-insensitive alphabetical order. A name alone does not pick out one entry: Name and
    /// UniqueName each appear for four followed types, Members, AllMembers and Item each appear for
    /// two, and Count appears both as a set property and as a function. Telling entries apart
    /// therefore needs the followed type or the construct as well. Filtering by followed type
    /// gives, for example, eight entries after a hierarchy and nineteen after a member.
    /// </summary>
    internal static class MdxLanguageStructure
    {
        /// <summary>
        /// Gets the MDX reserved words, in upper case.
        /// </summary>
        public static IList<string> ReservedWords { get; } = new List<string>
        {
            "ALL", "AND", "AS", "ASC", "AXIS", "BASC", "BDESC", "BY", "CALCULATE", "CASE", "CELL",
            "CHAPTERS", "COLUMNS", "CREATE", "CURRENTCUBE", "DESC", "DIMENSION", "DRILLTHROUGH",
            "ELSE", "EMPTY", "END", "EXCLUDEEMPTY", "FALSE", "FORMAT_STRING", "FROM", "HIDDEN",
            "INCLUDEEMPTY", "IS", "MAXROWS", "MEMBER", "NON", "NOT", "NULL", "ON", "OR", "PAGES",
            "POST", "PROPERTIES", "RETURN", "ROWS", "SCOPE", "SECTIONS", "SELECT", "SELF",
            "SELF_AND_AFTER", "SELF_AND_BEFORE", "SELF_BEFORE_AFTER", "SESSION", "SET", "SOLVE_ORDER",
            "THEN", "TRUE", "VISUAL", "WHEN", "WHERE", "WITH", "XOR"
        };

        /// <summary>
        /// Gets the functions, properties and methods of MDX.
        /// </summary>
        public static IList<MdxLanguageStructureItem> StructureItems { get; } = new List<MdxLanguageStructureItem>
        {
            // Properties reached with a dot, by the type they follow.
            new MdxLanguageStructureItem("CurrentMember", Construct.Property, MdxType.Member, MdxType.Hierarchy),
            new MdxLanguageStructureItem("DefaultMember", Construct.Property, MdxType.Member, MdxType.Hierarchy),
            new MdxLanguageStructureItem("AllMembers", Construct.Property, MdxType.Set, MdxType.Hierarchy),
            new MdxLanguageStructureItem("Members", Construct.Property, MdxType.Set, MdxType.Hierarchy),
            new MdxLanguageStructureItem("Levels", Construct.Method, MdxType.Level, MdxType.Hierarchy),
            new MdxLanguageStructureItem("Dimension", Construct.Property, MdxType.Dimension, MdxType.Hierarchy),
            new MdxLanguageStructureItem("Name", Construct.Property, MdxType.String, MdxType.Hierarchy),
            new MdxLanguageStructureItem("UniqueName", Construct.Property, MdxType.String, MdxType.Hierarchy),
            new MdxLanguageStructureItem("Members", Construct.Property, MdxType.Set, MdxType.Dimension),
            new MdxLanguageStructureItem("AllMembers", Construct.Property, MdxType.Set, MdxType.Dimension),
            new MdxLanguageStructureItem("Name", Construct.Property, MdxType.String, MdxType.Dimension),
            new MdxLanguageStructureItem("UniqueName", Construct.Property, MdxType.String, MdxType.Dimension),
            new MdxLanguageStructureItem("Ordinal", Construct.Property, MdxType.Number, MdxType.Level),
            new MdxLanguageStructureItem("Hierarchy", Construct.Property, MdxType.Hierarchy, MdxType.Level),
            new MdxLanguageStructureItem("Name", Construct.Property, MdxType.String, MdxType.Level),
            new MdxLanguageStructureItem("UniqueName", Construct.Property, MdxType.String, MdxType.Level),
            new MdxLanguageStructureItem("Children", Construct.Property, MdxType.Set, MdxType.Member),
            new MdxLanguageStructureItem("FirstChild", Construct.Property, MdxType.Member, MdxType.Member),
            new MdxLanguageStructureItem("LastChild", Construct.Property, MdxType.Member, MdxType.Member),
            new MdxLanguageStructureItem("FirstSibling", Construct.Property, MdxType.Member, MdxType.Member),
            new MdxLanguageStructureItem("LastSibling", Construct.Property, MdxType.Member, MdxType.Member),
            new MdxLanguageStructureItem("NextMember", Construct.Property, MdxType.Member, MdxType.Member),
            new MdxLanguageStructureItem("PrevMember", Construct.Property, MdxType.Member, MdxType.Member),
            new MdxLanguageStructureItem("Parent", Construct.Property, MdxType.Member, MdxType.Member),
            new MdxLanguageStructureItem("Siblings", Construct.Property, MdxType.Set, MdxType.Member),
            new MdxLanguageStructureItem("Level", Construct.Property, MdxType.Level, MdxType.Member),
            new MdxLanguageStructureItem("Hierarchy", Construct.Property, MdxType.Hierarchy, MdxType.Member),
            new MdxLanguageStructureItem("Dimension", Construct.Property, MdxType.Dimension, MdxType.Member),
            new MdxLanguageStructureItem("Name", Construct.Property, MdxType.String, MdxType.Member),
            new MdxLanguageStructureItem("UniqueName", Construct.Property, MdxType.String, MdxType.Member),
            new MdxLanguageStructureItem("Value", Construct.Property, MdxType.Number, MdxType.Member),
            new MdxLanguageStructureItem("MemberValue", Construct.Property, MdxType.Number, MdxType.Member),
            new MdxLanguageStructureItem("Lag", Construct.Method, MdxType.Member, MdxType.Member),
            new MdxLanguageStructureItem("Lead", Construct.Method, MdxType.Member, MdxType.Member),
            new MdxLanguageStructureItem("Properties", Construct.Method, MdxType.String, MdxType.Member),
            new MdxLanguageStructureItem("Count", Construct.Property, MdxType.Number, MdxType.Set),
            new MdxLanguageStructureItem("Item", Construct.Method, MdxType.Tuple, MdxType.Set),
            new MdxLanguageStructureItem("Current", Construct.Property, MdxType.Tuple, MdxType.Set),
            new MdxLanguageStructureItem("Item", Construct.Method, MdxType.Member, MdxType.Tuple),

            // Functions, offered by name wherever a word starts.
            new MdxLanguageStructureItem("Aggregate", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("Ancestor", Construct.Function, MdxType.Member),
            new MdxLanguageStructureItem("Ascendants", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Avg", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("BottomCount", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("BottomPercent", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("BottomSum", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("ClosingPeriod", Construct.Function, MdxType.Member),
            new MdxLanguageStructureItem("CoalesceEmpty", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("Count", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("Cousin", Construct.Function, MdxType.Member),
            new MdxLanguageStructureItem("CrossJoin", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Descendants", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Distinct", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("DistinctCount", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("Except", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Exists", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Filter", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Format", Construct.Function, MdxType.String),
            new MdxLanguageStructureItem("Generate", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Head", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Hierarchize", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("IIf", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("Intersect", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("IsAncestor", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("IsEmpty", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("IsLeaf", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("LastPeriods", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("LinkMember", Construct.Function, MdxType.Member),
            new MdxLanguageStructureItem("Max", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("Median", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("Min", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("MTD", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("NonEmpty", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("OpeningPeriod", Construct.Function, MdxType.Member),
            new MdxLanguageStructureItem("Order", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("ParallelPeriod", Construct.Function, MdxType.Member),
            new MdxLanguageStructureItem("PeriodsToDate", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("QTD", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Rank", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("StrToMember", Construct.Function, MdxType.Member),
            new MdxLanguageStructureItem("StrToSet", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("StrToTuple", Construct.Function, MdxType.Tuple),
            new MdxLanguageStructureItem("Subset", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Sum", Construct.Function, MdxType.Number),
            new MdxLanguageStructureItem("Tail", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("TopCount", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("TopPercent", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("TopSum", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("Union", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("WTD", Construct.Function, MdxType.Set),
            new MdxLanguageStructureItem("YTD", Construct.Function, MdxType.Set)
        };
    }
}
