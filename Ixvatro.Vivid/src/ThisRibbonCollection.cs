/*
 * Gives typed access to the add-in's ribbons on top of the Office Tools ribbon collection base.
 * The property and both explicit interface members pass straight through to the base class
 * lookups.
 */
namespace Ixvatro.Vivid
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;

    using Microsoft.Office.Tools.Ribbon;

    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Member")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisRibbonCollection : RibbonCollectionBase, RibbonReadOnlyCollection
    {
        /// <summary>
        /// Fetches the VividRibbon instance through the generic lookup, so callers need no cast.
        /// </summary>
        internal VividRibbon VividRibbon
        {
            get
            {
                return this.GetRibbon<VividRibbon>();
            }
        }

        /// <summary>
        /// Explicit implementations keep these lookups off the class surface, so they are reachable
        /// only through RibbonReadOnlyCollection.
        /// </summary>
        IRibbonExtension RibbonReadOnlyCollection.GetRibbon(Type ribbonType)
        {
            return base.GetRibbon(ribbonType);
        }

        IList<IRibbonExtension> RibbonReadOnlyCollection.GetRibbonContextCollection(object context, Type ribbonType)
        {
            return base.GetRibbonContextCollection(context, ribbonType);
        }
    }
}
