/*
 * Base of the named core model items (workflows, phases, parameters). It adds to ProjectBaseItem a
 * Name bound to the Name attribute, the scoped name built from the enclosing scope boundary, the
 * records of the items that refer to this one, and the symbol table definition. A rename is passed
 * on to the symbol table and, for a scope boundary, to every referenceable item below it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.CoreModel
{
    public abstract class NamedCoreFrameworkItem : ProjectBaseItem, IReferenceableItem, INamedItem
    {
        private string _name;
        private bool _isNameExplicitlySet;

        protected NamedCoreFrameworkItem(IFrameworkItem parentItem)
            : base(parentItem)
        {
            References = new HashSet<FrameworkItemReference>();
        }

        public event EventHandler<VulcanPropertyChangedEventArgs> ScopedNameChanged;

        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanging;

        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanged;

        /// <summary>
        /// Bound to the Name attribute; each change fires NameChanging, the property-changed
        /// notice, NameChanged, then the scoped-name updates, and the new Name counts as explicitly
        /// set, which later lets Name_EmitSingletonXml write the attribute.
        /// </summary>
        [AstXNameBinding("Name", PropertyRole.Definition, SchemaType.Attribute, false)]
        [DisplayName("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                // A read-only node silently ignores the assignment unless the global override flag
                // is on.
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }

                // With the change infrastructure off, the value is stored bare: no events, no
                // symbol table update, and _isNameExplicitlySet stays as it was, so
                // Name_EmitSingletonXml will not add a missing Name attribute for it.
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _name = value;
                    return;
                }

                if (_name != value)
                {
                    string oldValue = _name;
                    // Captured before the field changes because ScopedName is computed from Name;
                    // after the assignment the old value could no longer be rebuilt.
                    string oldScopedName = ScopedName;
                    if (NameChanging != null)
                    {
                        // Raised while _name still holds the old value, so handlers still see the
                        // old Name and ScopedName.
                        NameChanging(this, new VulcanPropertyChangedEventArgs("Name", oldValue, value));
                    }

                    _name = value;
                    _isNameExplicitlySet = true;
                    VulcanOnPropertyChanged("Name", oldValue, _name);
                    if (NameChanged != null)
                    {
                        NameChanged(this, new VulcanPropertyChangedEventArgs("Name", oldValue, _name));
                    }

                    // Updates the symbol table first, then raises the ScopedName notices.
                    OnScopedNameChanged(oldScopedName, ScopedName);
                    // A scope boundary's rename also changes the scoped names of everything under
                    // it, so each referenceable descendant is told; this item is skipped because
                    // it was notified just above.
                    if (this is IScopeBoundary)
                    {
                        foreach (IFrameworkItem item in AllDefinedSuccessors())
                        {
                            var referenceableItem = item as IReferenceableItem;
                            if (referenceableItem != null && !ReferenceEquals(referenceableItem, this))
                            {
                                // Each descendant builds its own names from these; renaming
                                // boundary W1 to W2 gives a phase P the change W1.P to W2.P.
                                referenceableItem.NotifyScopeBoundaryScopedNameChanged(oldScopedName, ScopedName);
                            }
                        }
                    }

                    OnNotificationTargetPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Name qualified by the enclosing scope boundary: Workflow.Phase for a phase named Phase in
        /// a workflow named Workflow. Computed from Name, so its changes are undone through Name.
        /// </summary>
        [Browsable(false)]
        [AstUndoIneligibleProperty]
        public string ScopedName
        {
            // An empty boundary scoped name is treated like no boundary, so no leading dot
            // appears; a null Name under boundary Workflow gives "Workflow.".
            get { return ScopeBoundary == null || string.IsNullOrEmpty(ScopeBoundary.ScopedName) ? Name : ScopeBoundary.ScopedName + "." + Name; }
        }

        [Browsable(false)]
        public HashSet<FrameworkItemReference> References { get; private set; }

        /// <summary>
        /// Records that frameworkItem refers to this item through propertyName; a record already
        /// present is kept.
        /// </summary>
        public bool Reference(IFrameworkItem frameworkItem, string propertyName)
        {
            // Returns true even when the record was already present.
            References.Add(new FrameworkItemReference(frameworkItem, propertyName, this));
            return true;
        }

        public bool Unreference(IFrameworkItem frameworkItem, string propertyName)
        {
            // Null arguments return false without touching the set; otherwise a new record with
            // the same three values is built to match the stored one.
            return frameworkItem != null && propertyName != null && References.Remove(new FrameworkItemReference(frameworkItem, propertyName, this));
        }

        /// <summary>
        /// Drops every record of frameworkItem, whatever the property.
        /// </summary>
        public bool Unreference(IFrameworkItem frameworkItem)
        {
            // Matches by ReferencingItem with ==, which on these interface-typed values is
            // reference equality; true only if at least one record went.
            return frameworkItem != null && References.RemoveWhere(reference => reference.ReferencingItem == frameworkItem) > 0;
        }

        public bool DefineSymbol()
        {
            // True whenever a table exists, whatever Add does with the item.
            if (SymbolTableProvider != null && SymbolTableProvider.SymbolTable != null)
            {
                SymbolTableProvider.SymbolTable.Add(this);
                return true;
            }

            return false;
        }

        public bool Undefine()
        {
            // Iterates over a copy, so the loop still runs if clearing a property changes
            // References; each referring property, found by name through reflection, is set to
            // null before the symbol is removed.
            foreach (FrameworkItemReference reference in new List<FrameworkItemReference>(References))
            {
                reference.ReferencingItem.GetType().GetProperty(reference.PropertyName).SetValue(reference.ReferencingItem, null, null);
            }

            // False when there is no symbol table, even after the references were cleared.
            return SymbolTableProvider != null && SymbolTableProvider.SymbolTable != null && SymbolTableProvider.SymbolTable.Remove(this);
        }

        public void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName)
        {
            // Example: with Name P, an old boundary name W1 and a new one W2 become W1.P and W2.P.
            string suffix = "." + Name;
            OnScopedNameChanged(oldScopedName + suffix, newScopedName + suffix);
        }

        /// <summary>
        /// The symbol table is updated first, so change handlers already find the new name there.
        /// </summary>
        protected void OnScopedNameChanged(string oldValue, string newValue)
        {
            if (SymbolTableProvider != null && SymbolTableProvider.SymbolTable != null)
            {
                SymbolTableProvider.SymbolTable.NotifyScopedNameChanged(this);
            }

            VulcanOnPropertyChanged("ScopedName", oldValue, newValue);
            if (ScopedNameChanged != null)
            {
                ScopedNameChanged(this, new VulcanPropertyChangedEventArgs("ScopedName", oldValue, newValue));
            }
        }

        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // The base copy runs first; the name then goes through the Name setter, so a read-only
            // target keeps its name and a writable one raises the full set of notices.
            base.CopyFrom(frameworkItem, unboundReferences);
            var rhs = frameworkItem as NamedCoreFrameworkItem;
            if (rhs != null)
            {
                Name = rhs.Name;
            }
        }

        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var rhs = frameworkItem as NamedCoreFrameworkItem;
            if (rhs != null)
            {
                // The Name attribute is re-annotated with this item, replacing any IFrameworkItem
                // annotation, so the attribute leads back to this item after the merge.
                var element = BoundXObject.XObject as XElement;
                XAttribute attribute = element == null ? null : element.Attribute("Name");
                if (attribute != null)
                {
                    attribute.RemoveAnnotations(typeof(IFrameworkItem));
                    attribute.AddAnnotation(this);
                }

                // Set after the annotation, so the rename happens with the attribute already
                // mapped to this item.
                Name = rhs.Name;
            }
        }

        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            base.EmitXmlForAction(action, bimlFileManager);
            // Only a Name action touches the attribute; other properties are left to the base
            // class.
            if (action.PropertyName == "Name")
            {
                Name_EmitSingletonXml();
            }
        }

        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            if (propertyName == "Name")
            {
                Name_EmitSingletonXml();
            }
        }

        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);
            Name_EmitSingletonXml();
        }

        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var target = targetItem as NamedCoreFrameworkItem;
            if (target != null)
            {
                // Goes through the target's setter, so the copy raises the usual rename notices
                // and updates its symbol table entry.
                target.Name = Name;
            }
        }

        public override string ToString()
        {
            // ScopedName is null only when Name is null and there is no boundary scoped name, so
            // the type name stands in then.
            return ScopedName ?? GetType().Name;
        }

        /// <summary>
        /// Writes the Name attribute once a name was set, and removes it for a null name.
        /// </summary>
        private void Name_EmitSingletonXml()
        {
            var element = BoundXObject.XObject as XElement;
            if (element == null)
            {
                // An item not bound to an element has no attribute to write.
                return;
            }

            if (Name == null)
            {
                XAttribute attribute = element.Attribute("Name");
                if (attribute != null)
                {
                    attribute.Remove();
                }
            }
            else if (_isNameExplicitlySet || element.Attribute("Name") != null)
            {
                // An existing attribute is always updated; a missing one is added only if the name
                // was set through the full setter path.
                element.SetAttributeValue("Name", Name);
            }
        }
    }
}
