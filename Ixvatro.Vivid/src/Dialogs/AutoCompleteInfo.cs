/*
 * Classifies an MDX identifier as a dimension, hierarchy, level or member for auto-complete. The
 * base class only recognises the measures name, treating it as a hierarchy and anything else as a
 * member. The ADOMD subclass first searches the named cube's metadata through its connection and
 * falls back to the base rule when nothing matches.
 */
using System;
using Ixvatro.Vivid.MdxLanguage;


namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// This class gets the type of the given name.  
    /// It is used for auto-complete dialog
    /// </summary>
    internal class MdxAutoCompleteInfo
    {
        public virtual MdxType GetTypeInfo(string id)
        {
            // Matching ignores case, so measures and [MEASURES] also give Hierarchy.
            if (id.Equals("Measures", StringComparison.OrdinalIgnoreCase)
                || id.Equals("[Measures]", StringComparison.OrdinalIgnoreCase))
            {
                return MdxType.Hierarchy;
            }
            return MdxType.Member;
        }
    }

    internal class AdomdMdxAutoCompleteInfo : MdxAutoCompleteInfo
    {
        private Microsoft.AnalysisServices.AdomdClient.AdomdConnection adomdConnection;

        private string cubeName;
        internal AdomdMdxAutoCompleteInfo(string cubename, Microsoft.AnalysisServices.AdomdClient.AdomdConnection cn)
        {
            cubeName = cubename;
            adomdConnection = cn;
        }

        /// <summary>
        /// Levels are tested before their hierarchy's own unique name, and hierarchies before their
        /// dimension, so the most specific match wins. For example, a dimension and a hierarchy
        /// sharing one unique name yield Hierarchy. A null connection or cube name skips the search
        /// entirely.
        /// </summary>
        public override MdxType GetTypeInfo(string id)
        {
            if (adomdConnection != null && cubeName != null)
            {
                foreach (Microsoft.AnalysisServices.AdomdClient.Dimension d in adomdConnection.Cubes[cubeName].Dimensions)
                {
                    foreach (Microsoft.AnalysisServices.AdomdClient.Hierarchy h in d.Hierarchies)
                    {
                        foreach (Microsoft.AnalysisServices.AdomdClient.Level l in h.Levels)
                        {
                            if (id.Equals(l.UniqueName, StringComparison.OrdinalIgnoreCase))
                            {
                                return MdxType.Level;
                            }
                        }
                        if (id.Equals(h.UniqueName, StringComparison.OrdinalIgnoreCase))
                        {
                            return MdxType.Hierarchy;
                        }
                    }
                    if (id.Equals(d.UniqueName, StringComparison.OrdinalIgnoreCase))
                    {
                        return MdxType.Dimension;
                    }
                }
            }
            return base.GetTypeInfo(id);
        }
    }
}
