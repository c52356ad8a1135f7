/*
 * Models one element of a key performance indicator as a measure the server calculates, links it
 * to the cube measure with the same in-cube name, and keeps an element name and a graphic name in
 * step with a bound XML element. The full constructor builds the caption, display folder and
 * expression from the KPI and element names, then finds the matching measure in the cube's symbol
 * table and links the two both ways. Property setters check for read-only state, raise change
 * notifications and record whether a string was explicitly set. The emit methods write or remove
 * the matching XML attributes. CopyFrom, MergeFrom, MergeCubes and the Duplicate family move the
 * three values between instances.
 */
namespace Ixvatro.Vivid.Model {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Linq;
    using Ixvatro;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    
    
    #region AstCodeGen.tt created classes
    #pragma warning disable 1591
    [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public class KpiElementCache : MeasureCache {
        
        /// <summary>
        /// Measure whose in-cube name equals this element's NameInCube, found by GetAliasedMeasure
        /// and serialized as the AliasedMeasureName attribute.
        /// </summary>
        private MeasureCache _aliasedMeasure;
        private string _graphicName;
        /// <summary>
        /// Becomes true only in the notifying branch of the GraphicName setter, and only when the
        /// value really changes. While false, GraphicName_EmitSingletonXml writes no attribute for
        /// a non-null value.
        /// </summary>
        private bool _isGraphicNameExplicitlySet;
        /// <summary>
        /// Counts every GraphicName assignment that passes the read-only check, including ones that
        /// assign an equal value or bypass change notification.
        /// </summary>
        private int _countSetGraphicName;
        private string _elementName;
        /// <summary>
        /// Same meaning as the graphic-name flag, for ElementName and its emitter.
        /// </summary>
        private bool _isElementNameExplicitlySet;
        private int _countSetElementName;

        // Constructor
        public KpiElementCache(IFrameworkItem parentItem) : base(parentItem) {
            // InitializeAstNode has an empty body here, so this constructor only hands the parent
            // to the base.
            InitializeAstNode();
        }

        /// <summary>
        /// Passes a null graphic name. The GraphicName setter sees no change from the initial null,
        /// so its explicit flag stays false and no GraphicName attribute is emitted.
        /// </summary>
        public KpiElementCache(string kpiName, string elementName, string nameInCube, CubeItemCache parent) : this(kpiName, elementName, nameInCube, null, parent) {
        }

        public KpiElementCache(string kpiName, string elementName, string nameInCube, string graphicName, CubeItemCache parent) : this(parent) {
            // Example: kpiName "Sales" and elementName "Goal" give Caption "Sales Goal",
            // DisplayFolder "Sales" and Expression "[Measures].[Sales Goal]". That expression is
            // reused as NonUniqueName.
            this.Caption = kpiName + " " + elementName;
            this.DisplayFolder = kpiName;
            this.Expression = "[Measures].[" + this.Caption + "]";
            this.NonUniqueName = this.Expression;
            // Name and NameInCube both take nameInCube. MergeCubes looks this element up by Name,
            // and GetAliasedMeasure looks up the measure by NameInCube.
            this.Name = nameInCube;
            this.NameInCube = nameInCube;
            this.GraphicName = graphicName;
            this.IsLocalCalculated = false;
            this.ElementName = elementName;
            this.IsServerCalculated = true;
            // Must run after NameInCube is assigned, because the measure lookup keys on it. It
            // also needs Cube to be reachable through the parent passed to the constructor.
            this.GetAliasedMeasure();
        }
        
        #pragma warning restore 1591
        
        /// <summary>
        /// After the base merge, finds the entry with this Name in the updated cube and copies its
        /// ElementName. If no entry exists or it is not a KpiElementCache, ElementName stays as it
        /// was.
        /// </summary>
        public override void MergeCubes(CubeCache updatedCube) {
            base.MergeCubes(updatedCube);
            KpiElementCache localKpiElement = (updatedCube.SymbolTable[typeof(KpiElementCache), this.Name] as KpiElementCache);
            if (localKpiElement != null) {
                this.ElementName = localKpiElement.ElementName;
            }
        }

        /// <summary>
        /// Links both ways: AliasedMeasure is set through its reference-tracking setter and, when a
        /// measure was found, its AliasedKpi points back here. If no MeasureCache has that name,
        /// AliasedMeasure becomes null and nothing else changes.
        /// </summary>
        private void GetAliasedMeasure() {
            this.AliasedMeasure = this.Cube.SymbolTable[typeof(MeasureCache), this.NameInCube] as MeasureCache;
            if (this.AliasedMeasure != null) {
                this.AliasedMeasure.AliasedKpi = this;
            }
        }

        #pragma warning disable 1591
        [AstXNameBinding("AliasedMeasureName", PropertyRole.Reference, SchemaType.Input, false)]
        [Browsable(true)]
        [DisplayName("Aliased Measure")]
        public MeasureCache AliasedMeasure {
            get {
                return _aliasedMeasure;
            }
            set {
                // Assignments to a read-only node are silently ignored unless the global override
                // flag is on. The same guard applies to every setter in this class.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    // With change infrastructure disabled, the field is assigned directly, without
                    // reference bookkeeping or change events.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        this._aliasedMeasure = value;
                    }
                    else {
                        // Assigning the same instance again does nothing, so references are not
                        // registered twice.
                        if ((this._aliasedMeasure != value)) {
                            // Remove Parent Reference
                            if (this._aliasedMeasure != null) {
                                // Releases the old measure's reference before the field changes,
                                // so the registered references always match the stored value.
                                this._aliasedMeasure.Unreference(this, "AliasedMeasure");
                            }
                        
                            MeasureCache oldValue = this._aliasedMeasure;
                            this._aliasedMeasure = value;

                            // Add Parent Reference
                            if (this._aliasedMeasure != null) {
                                this._aliasedMeasure.Reference(this, "AliasedMeasure");
                            }
                    
                            // Property Change Infrastructure
                            this.VulcanOnPropertyChanged("AliasedMeasure", oldValue, this._aliasedMeasure);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("AliasedMeasure"));
                            }
                        }
                    }
                }
            }
        }

        [AstXNameBinding("GraphicName", PropertyRole.Common, SchemaType.Input, false)]
        [Browsable(true)]
        [DisplayName("Graphic Name")]
        public string GraphicName {
            get {
                return _graphicName;
            }
            set {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    // Incremented before the disabled-infrastructure check, so it also counts
                    // direct assignments and assignments of an unchanged value.
                    _countSetGraphicName++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        this._graphicName = value;
                    }
                    else {
                        if ((this._graphicName != value)) {
                            string oldValue = this._graphicName;
                            this._graphicName = value;
                            // Set whenever the value changes, including a change to null. It is
                            // never reset, so later emits keep writing the attribute.
                            this._isGraphicNameExplicitlySet = true;
                            VulcanOnPropertyChanged("GraphicName", oldValue, this._graphicName);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("GraphicName"));
                            }
                        }
                    }
                }
            }
        }

        [AstXNameBinding("ElementName", PropertyRole.Common, SchemaType.Input, false)]
        [Browsable(true)]
        [DisplayName("Element Name")]
        public string ElementName {
            get {
                return _elementName;
            }
            set {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    // Follows the same counting, comparison and explicit-flag rules as the
                    // GraphicName setter.
                    _countSetElementName++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        this._elementName = value;
                    }
                    else {
                        if ((this._elementName != value)) {
                            string oldValue = this._elementName;
                            this._elementName = value;
                            this._isElementNameExplicitlySet = true;
                            VulcanOnPropertyChanged("ElementName", oldValue, this._elementName);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ElementName"));
                            }
                        }
                    }
                }
            }
        }
        #pragma warning restore 1591
        
        /// <summary>
        /// Creates a copy of this object by copying all properties, references, and children of another IFrameworkItem into this object.
        /// </summary>
        /// <param name="frameworkItem">Provides the object to be copied to this object.</param>
        /// <param name="unboundReferences">Reference to information regarding property values that could not yet be resolved and were thus left in an unboundReferences state.</param>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) {
            // The base copies the shared measure state first. Then, only for a KpiElementCache
            // source, the three values go through their setters, so read-only checks and
            // notifications apply. AliasedMeasure ends up sharing the source's measure instance.
            base.CopyFrom(frameworkItem, unboundReferences);
            KpiElementCache typedNode = frameworkItem as KpiElementCache;
            if ((typedNode != null)) {
                this.AliasedMeasure = typedNode.AliasedMeasure;
                this.GraphicName = typedNode.GraphicName;
                this.ElementName = typedNode.ElementName;
            }
        }
        
        /// <summary>
        /// Copies resolved properties and references from one framework item on to this framework item. This method is called when an input framework item was loaded by reference and the properties and references need to be copied to the item that references it. 
        /// </summary>
        /// <param name="frameworkItem">Provides the object to be copied to this object.</param>
        /// <param name="unboundReferences">Reference to information regarding property values that could not yet be resolved and were thus left in an unboundReferences state.</param>
        /// <param name="mergeBoundXObjects">True if the bound XObject should be copied from the other item. False typically when called by the XmlLoader.LoadByReference and true when called by the binding engine.</param>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects) {
            // Read before the base merge; these are the source item's unresolved bindings. They
            // decide below whether a null AliasedMeasure means cleared or not yet bound.
            HashSet<BindingItem> bindings = unboundReferences[frameworkItem];
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            KpiElementCache typedNode = frameworkItem as KpiElementCache;
            if ((typedNode != null)) {
                // Merge singleton node references and properties
                if (typedNode.AliasedMeasure == null) {
                    // A null source reference clears this one only when no pending binding targets
                    // AliasedMeasure. Otherwise the current value is kept, so a reference still
                    // awaiting resolution is not wiped.
                    if (!bindings.Any(item => (item.BoundProperty.Name == "AliasedMeasure"))) {
                        this.AliasedMeasure = null;
                    }
                }
                else {
                    this.AliasedMeasure = typedNode.AliasedMeasure;
                }

                // AnnotateGuidOnAttribute
                XElement xe = this.BoundXObject.XObject as XElement;
                XName name = XName.Get("GraphicName");
                if ((xe != null)) {
                    XAttribute attribute = xe.Attribute(name);
                    if ((attribute != null)) {
                        // Replaces the attribute's framework-item annotation with this item, so
                        // the attribute maps to the merge target instead of the source.
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                this.GraphicName = typedNode.GraphicName;
                // AnnotateGuidOnAttribute
                name = XName.Get("ElementName");
                if ((xe != null)) {
                    XAttribute attribute = xe.Attribute(name);
                    if ((attribute != null)) {
                        attribute.RemoveAnnotations(typeof(IFrameworkItem));
                        attribute.AddAnnotation(this);
                    }
                }
                this.ElementName = typedNode.ElementName;
            }
        }

        /// <summary>
        /// After the base handles inherited properties, picks the emitter whose property name
        /// matches. Names not listed here emit nothing extra.
        /// </summary>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager) {
            base.EmitXmlForAction(action, bimlFileManager);
            if ((action.PropertyName == "AliasedMeasure")) {
                this.AliasedMeasure_EmitSingletonXml();
            }
            if ((action.PropertyName == "GraphicName")) {
                this.GraphicName_EmitSingletonXml();
            }
            if ((action.PropertyName == "ElementName")) {
                this.ElementName_EmitSingletonXml();
            }
        }
        
        public override void EmitXmlForProperty(string propertyName, int index) {
            base.EmitXmlForProperty(propertyName, index);
            if ((propertyName == "AliasedMeasure")) {
                this.AliasedMeasure_EmitSingletonXml();
            }
            if ((propertyName == "GraphicName")) {
                this.GraphicName_EmitSingletonXml();
            }
            if ((propertyName == "ElementName")) {
                this.ElementName_EmitSingletonXml();
            }
        }
        
        /// <summary>
        /// Rewrites all three attributes on the bound element after the base writes its own.
        /// </summary>
        public override void EmitAllXml(BimlFileManager bimlFileManager) {
            base.EmitAllXml(bimlFileManager);
            this.AliasedMeasure_EmitSingletonXml();
            this.GraphicName_EmitSingletonXml();
            this.ElementName_EmitSingletonXml();
        }

        /// <summary>
        /// A null measure removes the AliasedMeasureName attribute. Otherwise the attribute gets
        /// the measure's least qualified name as seen from this item.
        /// </summary>
        private void AliasedMeasure_EmitSingletonXml() {
            XElement xelem = this.BoundXObject.XObject as XElement;
            if ((xelem != null)) {
                if ((this.AliasedMeasure == null)) {
                    XAttribute xattr = xelem.Attribute(XName.Get("AliasedMeasureName"));
                    if ((xattr != null)) {
                        xattr.Remove();
                    }
                }
                else {
                    XName xname = XName.Get("AliasedMeasureName");
                    xelem.SetAttributeValue(xname, ((this.AliasedMeasure == null) ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.AliasedMeasure, this)));
                }
            }
        }
        
        /// <summary>
        /// A null GraphicName removes the attribute. A non-null value is written only when the
        /// explicit flag is set, so a value assigned with change infrastructure disabled leaves any
        /// existing attribute as it is.
        /// </summary>
        private void GraphicName_EmitSingletonXml() {
            XElement xelem = this.BoundXObject.XObject as XElement;
            if ((xelem != null)) {
                if ((this.GraphicName == null)) {
                    XAttribute xattr = xelem.Attribute(XName.Get("GraphicName"));
                    if ((xattr != null)) {
                        xattr.Remove();
                    }
                }
                else {
                    XName xname = XName.Get("GraphicName");
                    if ((this._isGraphicNameExplicitlySet == true)) {
                        xelem.SetAttributeValue(xname, ((this.GraphicName == null) ? string.Empty : this.GraphicName.ToString()));
                    }
                }
            }
        }
        
        /// <summary>
        /// Applies the same null-removal and explicit-flag rules to the ElementName attribute.
        /// </summary>
        private void ElementName_EmitSingletonXml() {
            XElement xelem = this.BoundXObject.XObject as XElement;
            if ((xelem != null)) {
                if ((this.ElementName == null)) {
                    XAttribute xattr = xelem.Attribute(XName.Get("ElementName"));
                    if ((xattr != null)) {
                        xattr.Remove();
                    }
                }
                else {
                    XName xname = XName.Get("ElementName");
                    if ((this._isElementNameExplicitlySet == true)) {
                        xelem.SetAttributeValue(xname, ((this.ElementName == null) ? string.Empty : this.ElementName.ToString()));
                    }
                }
            }
        }

        private void InitializeAstNode() {
        }

        /// <summary>
        /// Validates the item (and children) and reports errors
        /// </summary>
        /// <param name="validationReporter"></param>
        public override void Validate(ValidationReporter validationReporter) {
            base.Validate(validationReporter);
        }

        /// <summary>
        /// Provides a collection of nodes that are defined by this node in a binding scope. Typically, IReferenceableItem objects are defined in a binding scope. A binding scope is an IScopeBoundary such as a project or data flow task.
        /// </summary>
        /// <returns>Returns a collection of defined nodes from within this binding scope.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes() {
            // Defines no nodes of its own, so the result holds only what the base defines.
            VulcanCollection<IFrameworkItem> definedObjects = new VulcanCollection<IFrameworkItem>();
            definedObjects.AddRange(base.DefinedAstNodes());
            return definedObjects;
        }

        /// <summary>
        /// Gets the XName of the underlying XObject for the BoundXObject.
        /// </summary>
        /// <remarks>This method is intended to be overriden by derived classes. For instance, if a class binds to two possible XNames, this method must be overriden to provide the XName based on additional context.</remarks>
        public override XName GetXObjectName() {
            // When this element sits under a MeasureCache as its AliasedKpi, it binds to the
            // AliasedKpiName attribute. In every other position the base decides the name.
            if (((this.ParentItem is MeasureCache) 
                        && (this.BoundXObject.PropertyName == "AliasedKpi"))) {
                XName name = XName.Get("AliasedKpiName");
                return name;
            }
            return base.GetXObjectName();
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() {
            // Binding searches only this item's own scope boundary.
            return new List<IScopeBoundary> { this.ScopeBoundary };
        }

        /// <summary>
        /// Creates a copy of this node
        /// </summary>
        /// <returns>IFrameworkItem copy of this node</returns>
        public override IFrameworkItem Duplicate() {
            // The overloads funnel into the final one. A missing parent defaults to the current
            // ParentItem, and a missing mapping starts empty.
            return this.Duplicate(this.ParentItem);
        }

        /// <summary>
        /// Creates a copy of this node
        /// </summary>
        /// <param name="duplicateMapping">Mapping of original nodes to duplicate nodes</param>
        /// <returns>The duplicated version of this item</returns>
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Creates a copy of this node
        /// </summary>
        /// <param name="parentItem">The new parent AST node</param>
        /// <returns>The duplicated version of this item</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem) {
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Creates a copy of this node with no children
        /// </summary>
        /// <param name="parentItem">The new parent AST node</param>
        /// <param name="duplicateMapping">Mapping of original nodes to duplicate nodes</param>
        /// <returns>The duplicated version of this item</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // Fills duplicateMapping with fresh definitions keyed by their originals. This item's
            // entry must exist afterwards, because the next line indexes it.
            Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// Copies properties from this item into the provided item (item of the same type)
        /// </summary>
        /// <param name="targetItem">The item to be duplicated into</param>
        /// <param name="duplicateMapping">Mapping of original nodes to duplicate nodes</param>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The type check comes after the base call, so the base part is already copied when a
            // wrong target type throws.
            if ((targetItem == null) 
                        || !(typeof(KpiElementCache).IsAssignableFrom(targetItem.GetType()))) {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            KpiElementCache targetTypedNode = ((KpiElementCache)(targetItem));
            // Duplicate Single References
            if ((this.AliasedMeasure == null)) {
                targetTypedNode.AliasedMeasure = null;
            }
            else if (duplicateMapping.ContainsKey(this.AliasedMeasure)) {
                targetTypedNode.AliasedMeasure = ((MeasureCache)(duplicateMapping[this.AliasedMeasure]));
            }
            else {
                targetTypedNode.AliasedMeasure = this.AliasedMeasure;
            }
            // Singleton Property
            targetTypedNode.GraphicName = this.GraphicName;
            // Singleton Property
            targetTypedNode.ElementName = this.ElementName;
        }

        /// <summary>
        /// Creates a copy of this node with no children. Note: This method is a hook for derived classes to override, allowing a derived element to return a different instance of itself.
        /// </summary>
        /// <param name="parentItem">Specifies the parent of the new element.</param>
        /// <returns>Returns a new framework item with default constructor values.</returns>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // Creates a fresh element carrying only the bound property name, so GetXObjectName on
            // the copy picks the same XML name as the source.
            return new KpiElementCache(parentItem) { 
                    BoundXObject = { PropertyName = this.BoundXObject.PropertyName } };                              
        }      
    }
    #pragma warning restore 1591
    #endregion
}
