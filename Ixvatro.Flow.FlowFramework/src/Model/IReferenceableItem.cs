/*
 * An item that other items can refer to by its scoped name. It keeps the records of who refers to
 * it through which property, and defines or undefines itself in its provider's symbol table.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IReferenceableItem : IFrameworkItem, INamedItem
    {
        /// <summary>
        /// The name qualified by the enclosing scope boundaries, e.g. Workflow.Phase.
        /// </summary>
        string ScopedName { get; }

        /// <summary>
        /// One record per referring item and property.
        /// </summary>
        HashSet<FrameworkItemReference> References { get; }

        event EventHandler<VulcanPropertyChangedEventArgs> ScopedNameChanged;

        /// <summary>
        /// Raised before Name changes, while it still holds the old value.
        /// </summary>
        event EventHandler<VulcanPropertyChangedEventArgs> NameChanging;

        /// <summary>
        /// Raised after Name has changed.
        /// </summary>
        event EventHandler<VulcanPropertyChangedEventArgs> NameChanged;

        bool Reference(IFrameworkItem frameworkItem, string propertyName);

        bool Unreference(IFrameworkItem frameworkItem, string propertyName);

        bool Unreference(IFrameworkItem frameworkItem);

        bool DefineSymbol();

        /// <summary>
        /// Clears every property that refers to this item, then removes it from the symbol table.
        /// </summary>
        bool Undefine();

        /// <summary>
        /// Tells the item that an enclosing scope changed its scoped name; both names are the
        /// scope's names, to which the item appends its own.
        /// </summary>
        void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName);

        IEnumerable<IFrameworkItem> AllDefinedSuccessors();
    }
}
