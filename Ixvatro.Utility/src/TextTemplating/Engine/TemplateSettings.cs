/*
 * Settings a template gives in its template directive for the way its output is used:
 * <#@ template tier="1" mergemode="LocalMerge" addtoheadofcollections="true" #>. Templates of a
 * lower tier run first; the merge mode and the collection position say how the output joins the
 * model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// Tier, merge mode and insertion position of a template's output.
    /// </summary>
    public class TemplateSettings
    {
        /// <summary>
        /// Attribute of the template directive that sets Tier.
        /// </summary>
        public const string TierAttribute = "tier";

        /// <summary>
        /// Attribute of the template directive that sets MergeMode.
        /// </summary>
        public const string MergeModeAttribute = "mergemode";

        /// <summary>
        /// Attribute of the template directive that sets AddToHeadOfCollections.
        /// </summary>
        public const string AddToHeadOfCollectionsAttribute = "addtoheadofcollections";

        /// <summary>
        /// Creates the defaults: tier 0, Merge, items appended at the end of collections.
        /// </summary>
        public TemplateSettings()
        {
            MergeMode = MergeMode.Merge;
        }

        /// <summary>
        /// Order of execution: templates of a lower tier run first.
        /// </summary>
        public int Tier { get; set; }

        /// <summary>
        /// How the output is brought into the model.
        /// </summary>
        public MergeMode MergeMode { get; set; }

        /// <summary>
        /// True when new items go at the head of collections instead of the end.
        /// </summary>
        public bool AddToHeadOfCollections { get; set; }

        /// <summary>
        /// Takes the values given by the attributes of a template directive; attribute names are
        /// compared without case and absent ones keep their value.
        /// </summary>
        public void Read(IDictionary<string, string> attributes)
        {
            foreach (KeyValuePair<string, string> attribute in attributes)
            {
                if (string.Equals(attribute.Key, TierAttribute, StringComparison.OrdinalIgnoreCase))
                {
                    Tier = int.Parse(attribute.Value, CultureInfo.InvariantCulture);
                }
                else if (string.Equals(attribute.Key, MergeModeAttribute, StringComparison.OrdinalIgnoreCase))
                {
                    MergeMode = (MergeMode)Enum.Parse(typeof(MergeMode), attribute.Value, true);
                }
                else if (string.Equals(attribute.Key, AddToHeadOfCollectionsAttribute, StringComparison.OrdinalIgnoreCase))
                {
                    AddToHeadOfCollections = bool.Parse(attribute.Value);
                }
            }
        }
    }
}
