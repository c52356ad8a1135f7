/*
 * Settings the markup parser needs for one language: the XML namespace its elements live in, the
 * root item type, whether parsed children go to the head of collections and whether parsed items
 * skip incremental change tracking.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public class LanguageSettings
    {
        public LanguageSettings(string defaultXmlNamespace, Type rootItemType)
        {
            DefaultXmlNamespace = defaultXmlNamespace;
            RootItemType = rootItemType;
        }

        public string DefaultXmlNamespace { get; private set; }

        public Type RootItemType { get; private set; }

        /// <summary>
        /// When true, items parsed into an existing collection are inserted at its head, in
        /// document order, instead of appended.
        /// </summary>
        public bool AddToHeadOfCollectionByDefault { get; set; }

        public bool ForceDisableIncrementalChangeTracking { get; set; }
    }
}
