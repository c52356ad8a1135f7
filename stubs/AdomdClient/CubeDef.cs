/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the metadata of one cube,
 * built from a cube element of the cube file: its dimensions ([Measures] first), measures, KPIs
 * and named sets, and the lookup of its members by unique name.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    /// <summary>
    /// The metadata of a cube.
    /// </summary>
    public sealed class CubeDef
    {
        /// <summary>
        /// Matches a statement "CREATE MEASURE [cube].'table'[name]=expression;" of the script.
        /// </summary>
        private static readonly Regex CreateMeasure = new Regex(
            @"CREATE\s+MEASURE\s+\[[^\]]*\]\.'(?<table>[^']*)'\[(?<name>[^\]]*)\]\s*=(?<expression>[^;]*);",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// The cube's members by unique name, ignoring case.
        /// </summary>
        private readonly Dictionary<string, Member> _members = new Dictionary<string, Member>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Builds the cube's metadata from its element.
        /// </summary>
        internal CubeDef(AdomdConnection connection, XElement element)
        {
            ParentConnection = connection;
            Element = element;
            Name = CubeXml.Attr(element, "name", null);
            Caption = CubeXml.Attr(element, "caption", Name);
            Description = CubeXml.Attr(element, "description", string.Empty);
            LastProcessed = CubeXml.Date(element, "lastProcessed");
            LastUpdated = CubeXml.Date(element, "lastUpdated");

            var measures = new List<Measure>();
            foreach (XElement group in element.Elements("measureGroup"))
            {
                measures.AddRange(group.Elements("measure").Select(measure => new Measure(measure, CubeXml.Attr(group, "name", null))));
            }

            XElement script = element.Element("script");
            if (script != null)
            {
                foreach (Match match in script.Elements("command").SelectMany(command => CreateMeasure.Matches(command.Value).Cast<Match>()))
                {
                    string name = match.Groups["name"].Value;
                    if (!measures.Any(measure => string.Equals(measure.Name, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        measures.Add(new Measure(name, match.Groups["table"].Value, match.Groups["expression"].Value.Trim()));
                    }
                }
            }

            Measures = new MeasureCollection(measures);

            var dimensions = new List<Dimension> { new Dimension(measures) };
            dimensions.AddRange(element.Elements("dimension").Select(dimension => new Dimension(dimension)));
            Dimensions = new DimensionCollection(dimensions);

            Kpis = new KpiCollection(element.Elements("measureGroup").SelectMany(group => group.Elements("kpi"))
                .Select(kpi => new Kpi(kpi, CubeXml.Attr(kpi.Parent, "name", null)))
                .Concat(element.Elements("kpi").Select(kpi => new Kpi(kpi, string.Empty))).ToList());
            NamedSets = new NamedSetCollection(element.Elements("set").Select(set => new NamedSet(set)).ToList());

            foreach (Member member in dimensions.SelectMany(dimension => dimension.Hierarchies).SelectMany(hierarchy => hierarchy.AllMembers))
            {
                _members[member.UniqueName] = member;
            }
        }

        /// <summary>
        /// The cube's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The cube's caption.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// The cube's description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// When the cube was last processed.
        /// </summary>
        public DateTime LastProcessed { get; private set; }

        /// <summary>
        /// When the cube's schema was last updated.
        /// </summary>
        public DateTime LastUpdated { get; private set; }

        /// <summary>
        /// The kind of cube.
        /// </summary>
        public CubeType Type
        {
            get { return CubeType.Cube; }
        }

        /// <summary>
        /// The connection the cube was read through.
        /// </summary>
        public AdomdConnection ParentConnection { get; private set; }

        /// <summary>
        /// The cube's dimensions, [Measures] first.
        /// </summary>
        public DimensionCollection Dimensions { get; private set; }

        /// <summary>
        /// The cube's measures.
        /// </summary>
        public MeasureCollection Measures { get; private set; }

        /// <summary>
        /// The cube's key performance indicators.
        /// </summary>
        public KpiCollection Kpis { get; private set; }

        /// <summary>
        /// The cube's named sets.
        /// </summary>
        public NamedSetCollection NamedSets { get; private set; }

        /// <summary>
        /// The cube's element in the cube file.
        /// </summary>
        internal XElement Element { get; private set; }

        /// <summary>
        /// Returns the member with the given unique name, or null when the cube has none.
        /// </summary>
        internal Member FindMember(string uniqueName)
        {
            Member member;
            return _members.TryGetValue(uniqueName, out member) ? member : null;
        }
    }
}
