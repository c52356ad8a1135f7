/*
 * Adds a single boolean flag, NotUsed, to a hierarchy in the cube model, on top of everything
 * HierarchyCache already handles. Every override calls its base first and then deals with NotUsed
 * only, so names, levels and binding stay the base class's job. Assigning NotUsed raises change
 * notifications and marks the flag as explicitly set. The XML emit methods write the attribute to
 * the bound element only after that mark, so a flag that was never assigned never appears in the
 * XML. Copy, merge and duplicate all move the flag through the public setter, so they obey the
 * same read-only and notification rules.
 */
#pragma warning disable 1591

namespace Ixvatro.Vivid.Model {
    
    
    /// <summary>
    ///ConstructedHierarchyCache XmlSchemaType
    ///</summary>
    [global::Ixvatro.Flow.FlowFramework.Markup.AstSchemaTypeBindingAttribute("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public class ConstructedHierarchyCache : global::Ixvatro.Vivid.Model.HierarchyCache {
        
        /// <summary>
        /// Backing value for NotUsed; it starts as false, like any bool field.
        /// </summary>
        private bool _notUsed;

        /// <summary>
        /// Becomes true only when the setter actually changes the value with the change
        /// infrastructure enabled. The emit step writes the XML attribute only when this is true.
        /// Assigning false to a fresh item therefore leaves it false and writes nothing.
        /// </summary>
        private bool _isNotUsedExplicitlySet;

        /// <summary>
        /// Counts every set that gets past the read-only check, including sets that leave the value
        /// unchanged and sets made while events are disabled.
        /// </summary>
        private int _countSetNotUsed;

        /// <summary>
        /// Attaches the item to its parent through the base constructor and then runs
        /// InitializeAstNode, which does nothing for this type.
        /// </summary>
        public ConstructedHierarchyCache(global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : 
                base(parentItem) {
            InitializeAstNode();
        }

        /// <summary>
        /// The caption keeps the plain name and the name is wrapped in a fixed prefix. For example,
        /// "Region" gives Caption "Region" and Name "[Constructed].[Region]". Invariant culture
        /// keeps the text the same on every locale.
        /// </summary>
        public ConstructedHierarchyCache(string name, global::Ixvatro.Vivid.Model.CubeCache cube) : 
                this(((global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem)(cube))) {
            this.Caption = name;
            this.Name = string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "[Constructed].[{0}]", name);
        }

        /// <summary>
        /// Copies the caption and name unchanged but not NotUsed. Levels are rebuilt one by one,
        /// and any source level that is not a ConstructedLevelCache is skipped without notice, so
        /// the copy can have fewer levels than the source.
        /// </summary>
        public ConstructedHierarchyCache(global::Ixvatro.Vivid.Model.ConstructedHierarchyCache source, global::Ixvatro.Vivid.Model.CubeCache cube) : 
                this(((global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem)(cube))) {
            this.Caption = source.Caption;
            this.Name = source.Name;
            global::Ixvatro.Vivid.Model.ConstructedLevelCache typedItem;
            foreach (global::Ixvatro.Vivid.Model.LevelCache item in source.Levels) {
                typedItem = item as global::Ixvatro.Vivid.Model.ConstructedLevelCache;
                if ((typedItem != null)) {
                    // Each new level is built against this hierarchy's Cube, not the source's, so
                    // the copied levels belong to the target cube.
                    global::Ixvatro.Vivid.Model.ConstructedLevelCache newItem = new global::Ixvatro.Vivid.Model.ConstructedLevelCache(typedItem, this.Cube);
                    this.Levels.Add(newItem);
                }
            }
        }

        #region NotUsed
        /// <summary>
        /// Browsable false keeps the flag out of property grids, although it is still saved and
        /// copied.
        /// </summary>
        [global::System.ComponentModel.DisplayNameAttribute("Not Used")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public bool NotUsed {
            get {
                return this._notUsed;
            }
            set {
                // On a read-only node every assignment is dropped silently, unless the global
                // override switch is on.
                if ((global::Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !(this.IsAstNodeReadOnly))) {
                    _countSetNotUsed += 1;
                    // With all change events disabled the value is stored directly. The
                    // explicit-set mark is not raised, so such a value is not written out by the
                    // emit methods.
                    if (global::Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        this._notUsed = value;
                        return;
                    }
                    // Only a real change notifies. For example, going from false to true stores
                    // true, marks the flag as explicit, raises the property-changed event and then
                    // tells the notification target, if there is one.
                    if ((this._notUsed != value)) {
                        bool oldValue = this._notUsed;
                        this._notUsed = value;
                        this._isNotUsedExplicitlySet = true;
                        this.VulcanOnPropertyChanged("NotUsed", oldValue, this._notUsed);
                        if ((this.PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs("NotUsed"));
                        }
                    }
                }
            }
        }
        #endregion

        #region CopyFrom
        public override void CopyFrom(global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, global::Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences) {
            base.CopyFrom(frameworkItem, unboundReferences);
            // The base copy always runs. NotUsed is taken only when the source is the same type,
            // so copying from a plain HierarchyCache leaves the flag as it was.
            global::Ixvatro.Vivid.Model.ConstructedHierarchyCache typedItem = frameworkItem as global::Ixvatro.Vivid.Model.ConstructedHierarchyCache;
            if ((typedItem != null)) {
                this.NotUsed = typedItem.NotUsed;
            }
        }
        #endregion

        #region MergeFrom
        public override void MergeFrom(global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, global::Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects) {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            global::Ixvatro.Vivid.Model.ConstructedHierarchyCache typedItem = frameworkItem as global::Ixvatro.Vivid.Model.ConstructedHierarchyCache;
            if ((typedItem != null)) {
                // Before taking the value, an existing NotUsed attribute on the bound element has
                // its item annotation replaced with this object, so the XML attribute now points
                // back to the merged item rather than the old one.
                System.Xml.Linq.XElement frameworkElement = this.BoundXObject.XObject as System.Xml.Linq.XElement;
                System.Xml.Linq.XName attributeName = System.Xml.Linq.XName.Get("NotUsed");
                if ((frameworkElement != null)) {
                    System.Xml.Linq.XAttribute attribute = frameworkElement.Attribute(attributeName);
                    if ((attribute != null)) {
                        attribute.RemoveAnnotations(typeof(global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                // The value is assigned after the annotation, through the setter, so the merge
                // raises the usual change events.
                this.NotUsed = typedItem.NotUsed;
            }
        }
        #endregion

        #region EmitXmlFor
        public override void EmitXmlForAction(global::Ixvatro.Flow.FlowFramework.Engine.Actions.AstEnginePropertyAction action, global::Ixvatro.Flow.FlowFramework.Engine.BimlFileManager bimlFileManager) {
            base.EmitXmlForAction(action, bimlFileManager);
            // Only an action on NotUsed rewrites the attribute; the base handles every other
            // property.
            if ((action.PropertyName == "NotUsed")) {
                this.NotUsed_EmitSingletonXml();
            }
        }

        public override void EmitXmlForProperty(string propertyName, int index) {
            base.EmitXmlForProperty(propertyName, index);
            if ((propertyName == "NotUsed")) {
                this.NotUsed_EmitSingletonXml();
            }
        }
        #endregion

        #region EmitAllXml
        /// <summary>
        /// Writes the base XML first and then the NotUsed attribute, under the same explicit-set
        /// rule.
        /// </summary>
        public override void EmitAllXml(global::Ixvatro.Flow.FlowFramework.Engine.BimlFileManager bimlFileManager) {
            base.EmitAllXml(bimlFileManager);
            this.NotUsed_EmitSingletonXml();
        }
        #endregion

        #region EmitSingletonXml

        private void NotUsed_EmitSingletonXml() {
            System.Xml.Linq.XElement frameworkElement = this.BoundXObject.XObject as System.Xml.Linq.XElement;
            if ((frameworkElement != null)) {
                System.Xml.Linq.XName attributeName = System.Xml.Linq.XName.Get("NotUsed");
                // bool.ToString gives "True" or "False", so it is lowered to "true" or "false".
                // SetAttributeValue creates the attribute or replaces its current value.
                if ((this._isNotUsedExplicitlySet && (this.NotUsed.ToString() != null))) {
                    frameworkElement.SetAttributeValue(attributeName, this.NotUsed.ToString().ToLowerInvariant());
                }
            }
        }
        #endregion

        private void InitializeAstNode() {
        }

        #region Validate
        public override void Validate(global::Ixvatro.Flow.FlowFramework.Validation.ValidationReporter validationReporter) {
            base.Validate(validationReporter);
        }
        #endregion

        #region DefinedAstNodes
        /// <summary>
        /// Returns a fresh collection holding only the base nodes, because this type defines no
        /// child nodes of its own.
        /// </summary>
        public override global::Ixvatro.Utility.Collections.VulcanCollection<global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> DefinedAstNodes() {
            global::Ixvatro.Utility.Collections.VulcanCollection<global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> collection = new global::Ixvatro.Utility.Collections.VulcanCollection<global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>();
            collection.AddRange(base.DefinedAstNodes());
            return collection;
        }
        #endregion

        #region GetXObjectName
        public override System.Xml.Linq.XName GetXObjectName() {
            return base.GetXObjectName();
        }
        #endregion

        #region BindingScopeBoundaries
        /// <summary>
        /// A new list with the single ScopeBoundary is built on every call.
        /// </summary>
        public override global::System.Collections.Generic.IEnumerable<global::Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries() {
            return (new global::System.Collections.Generic.List<global::Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> {
                    ScopeBoundary});
        }
        #endregion

        #region Duplicate

        public override global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate() {
            return this.Duplicate(this.ParentItem);
        }

        public override global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(global::System.Collections.Generic.Dictionary<global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping) {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        public override global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) {
            return this.Duplicate(parentItem, new global::System.Collections.Generic.Dictionary<global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>());
        }

        public override global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem, global::System.Collections.Generic.Dictionary<global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping) {
            // After this call the mapping must hold an entry for this item; the indexer below
            // throws KeyNotFoundException if it does not. The same mapping is passed on so that
            // shared references resolve to the same copies.
            global::Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// The base copy runs before the type check. A null target or a target of another type then
        /// throws ArgumentException, and only a matching target receives NotUsed.
        /// </summary>
        public override void DuplicateInto(global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem targetItem, global::System.Collections.Generic.Dictionary<global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping) {
            base.DuplicateInto(targetItem, duplicateMapping);
            if (((targetItem == null) 
                        || (typeof(global::Ixvatro.Vivid.Model.ConstructedHierarchyCache).IsAssignableFrom(targetItem.GetType()) == false))) {
                throw new global::System.ArgumentException("Provided target node is not of the correct type.");
            }
            global::Ixvatro.Vivid.Model.ConstructedHierarchyCache castItem = ((global::Ixvatro.Vivid.Model.ConstructedHierarchyCache)(targetItem));
            castItem.NotUsed = this.NotUsed;
        }

        /// <summary>
        /// Builds an empty shell under the given parent that carries only the bound property name;
        /// DuplicateInto fills in the rest later.
        /// </summary>
        public override global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem DuplicateHusk(global::Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) {
            global::Ixvatro.Vivid.Model.ConstructedHierarchyCache newItem = new global::Ixvatro.Vivid.Model.ConstructedHierarchyCache(parentItem);
            newItem.BoundXObject.PropertyName = this.BoundXObject.PropertyName;
            return newItem;
        }
        #endregion
    }
}
