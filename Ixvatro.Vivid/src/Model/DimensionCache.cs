/*
 * Models one cube dimension in a cached, XML-bound tree, filled either from an MDSCHEMA dimension
 * row plus hierarchy schema queries or from an ADOMD.NET Dimension object. Both loading paths add
 * attribute hierarchies before user hierarchies and place each one under Children, or through
 * AddItemToDisplayFolders when it has a display folder. Its own value property is WriteEnabled,
 * whose setter records whether the value was explicitly changed; that record decides whether the
 * XML sync methods write the WriteEnabled attribute onto the bound element. The copy, merge and
 * duplicate overrides first delegate to the base class and then carry WriteEnabled across. The
 * node also finds its live ADOMD.NET dimension, maps dimension type codes, keeps a per-workbook
 * hidden-filter entry and lists the measure groups that use it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AnalysisServices.AdomdClient;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;
using System.Globalization;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.ComponentModel;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Xml.Linq;
using Ixvatro.Utility.Collections;
using Ixvatro.Flow.FlowFramework.Engine;

#pragma warning disable 109
namespace Ixvatro.Vivid.Model 
{
    /// <summary>
    /// Cube dimension node whose state beyond the base item is the write flag, a lazily found
    /// ADOMD.NET dimension and an original name.
    /// </summary>
    [AstSchemaTypeBinding("","http://schemas.vivid.example/VividCubeModel.xsd"   )]
    public class DimensionCache : global::Ixvatro.Vivid.Model.DimensionItemCache 
    {
        /// <summary>
        /// Backing value for WriteEnabled; it stays false until a setter call changes it.
        /// </summary>
        private Boolean _writeEnabled;
        /// <summary>
        /// Becomes true only when the setter actually changes the value while change notification
        /// is enabled. WriteEnabled_EmitSingletonXml writes the attribute only after that, so a
        /// dimension whose flag stays false emits no WriteEnabled attribute.
        /// </summary>
        private Boolean _isWriteEnabledExplicitlySet;
        private int _countSetWriteEnabled = 0;
        /// <summary>
        /// Cache filled by GetCubeDimension; it stays null until a lookup finds a match.
        /// </summary>
        private Microsoft.AnalysisServices.AdomdClient.Dimension _cubeDimension;
        /// <summary>
        /// Backing value for OriginalName; every change also rewrites this dimension's entry in the
        /// workbook's hidden-context mapping.
        /// </summary>
        private string _originalName;

        [AstXNameBinding("WriteEnabled", PropertyRole.Singleton, SchemaType.ImplicitProperty, false)] 
        [DisplayName("Write Enabled")]
		[Browsable(true)]
        public Boolean WriteEnabled 
		{
            get 
            {
                return this._writeEnabled;
            }

            set 
            {
                // A read-only node silently keeps its value unless the framework-wide override is
                // on, and the call then leaves no trace.
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetWriteEnabled = this._countSetWriteEnabled + 1;
                // With the change infrastructure disabled, the value is stored without
                // notification and without being marked as explicitly set, so later XML emission
                // will not write it.
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    this._writeEnabled = value; 
                }
                else
                {
                    Boolean oldValue = this._writeEnabled;
                    // Only fire notification if we're actually changing values.
                    System.Boolean __vulcan_predicate = this._writeEnabled != value;
                    // Because equal values skip the whole block, assigning false to a new node
                    // neither notifies nor sets the explicit flag.
                    if (true && __vulcan_predicate)
                    {
                        this._writeEnabled = value;
                        // Set together with the value so that the next
                        // WriteEnabled_EmitSingletonXml call writes the attribute.
                        this._isWriteEnabledExplicitlySet = true;
	                    base.VulcanOnPropertyChanged("WriteEnabled", oldValue, this._writeEnabled);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.
                                NotifySingletonPropertyChanged(this, 
                                    new PropertyChangedEventArgs("WriteEnabled"));
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Base properties are copied first. WriteEnabled follows only when the source is also a
        /// DimensionCache, and it goes through the setter, so the read-only and unchanged-value
        /// rules still apply.
        /// </summary>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);

            if (frameworkItem is DimensionCache)
            {
                DimensionCache castedValue = (DimensionCache)frameworkItem;

                this.WriteEnabled = castedValue.WriteEnabled;
            }
        }

        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            
            if (frameworkItem is DimensionCache)
            {
                DimensionCache typedFrameworkItem = (DimensionCache)frameworkItem;
                // When the bound XObject is an element carrying a WriteEnabled attribute, that
                // attribute's IFrameworkItem annotations are replaced with this node. The
                // attribute then maps back to the merge target rather than the source, and the
                // value is copied through the setter.
                XElement xParent = this.BoundXObject.XObject as XElement;
                XName propertyName = XName.Get( "WriteEnabled" );
                if ( xParent != null )
                {
                    XAttribute xAttribute = xParent.Attribute( propertyName );                 
                    if ( xAttribute != null )
                    {
                        xAttribute.RemoveAnnotations<IFrameworkItem>();
                        xAttribute.AddAnnotation( this );
                    }
                }

                this.WriteEnabled = typedFrameworkItem.WriteEnabled;
            }
        }

        /// <summary>
        /// Notifies any bound XObjects for this node that the given property has been changed.
        /// </summary>
        /// <param name="action">The action which is causing the current context to be bound to an XObject, in addition to updating it.</param>
        /// <param name="bimlFileManager">The .NET XmlDocument for BIML File, if applicable, currently being generated.</param>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            base.EmitXmlForAction(action, bimlFileManager);

            // Only an action on WriteEnabled touches the attribute; all other property names are
            // handled entirely by the base call.
            if (action.PropertyName == "WriteEnabled")
            {
                this.WriteEnabled_EmitSingletonXml();
            }
		}

        /// <summary>
        /// Notifies any bound XObjects for this node that the given property has been changed.
        /// </summary>
        /// <param name="propertyName">The name of the property which is causing any bound XObject to be updated.</param>
        /// <param name="index">The new state of the index requested from the collection property if the property is a collection property (otherwise -1).</param>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);

            // Uses the same name filter as EmitXmlForAction; the index argument plays no part for
            // this singleton property.
            if (propertyName == "WriteEnabled")
            {
                this.WriteEnabled_EmitSingletonXml();
            }
        }

        /// <summary>
        /// Recursively updates all bound XObjects from this node to complete all
        /// needed additions and updates of bound XObjects.
        /// </summary>
        /// <param name="bimlFileManager">The .NET XmlDocument for BIML File, if applicable, currently being generated.</param>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);

            // Runs after the base emission regardless of any property name, and is still gated by
            // the explicit-set flag inside the helper.
            this.WriteEnabled_EmitSingletonXml();
        }

        #region XObject Synchronization

        /// <summary>
        /// Syncs up the existance and value of a WriteEnabled property of data
        /// type this node as the root node in the bound XObject.
        /// </summary>
        private void WriteEnabled_EmitSingletonXml()
        {
            XElement xRoot = this.BoundXObject.XObject as XElement;
            // Nothing happens when the binding holds no element, for example when it is null or an
            // attribute.
            if (xRoot != null)
            {
                XName attributeName = XName.Get("WriteEnabled");
                // Update the property.
                if (this._isWriteEnabledExplicitlySet)
                {
                    // Boolean.ToString gives "True" or "False", and lowercasing yields "true" or
                    // "false", the XML Schema boolean spelling. Once written, the attribute is
                    // only ever updated here and never removed.
                    xRoot.SetAttributeValue(attributeName, this.WriteEnabled.ToString().ToLowerInvariant());		    
                }
            }
        }
        #endregion

        /// <summary>
        /// Custom initialization logic. Customized within the xsd sources.
        /// </summary>
        private void InitializeAstNode()
        {
        }

        /// <summary>
        /// Runs all validation rules from this component on the node an all of its descendents,
        /// with errors or warnings reported to the passed ValidationReporter.
        /// </summary>
        /// <param name="validationReporter">The validation reporter to use when reporting validation warnings or errors.</param>
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }

        /// <summary>
        /// Creates a new collection containing this node and all descendents along with all
        /// XObjects and XVariables it may contain.
        /// </summary>      
        /// <returns>
        /// A new collection containing this node and all descendents along with all
        /// XObjects and XVariables it may contain.
        /// </returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Builds a fresh collection from the base result and adds no entries of its own.
            VulcanCollection<IFrameworkItem> returnValue = new VulcanCollection<IFrameworkItem>();
            returnValue.AddRange(base.DefinedAstNodes());
            return returnValue;
        }

        /// <summary>
        /// Returns the XName of the XObject that this framework item is bound to. Used if while 
        /// binding to an existing file, an element has to be added.
        /// </summary>
        /// <returns>XName of the bound XObject.</returns>
        public override XName GetXObjectName()
        {
            // Chooses the element name from where the node sits. As a cube's Dimensions entry, or
            // with no property name, it is a namespaced top-level element. Under an AttributeCache
            // it is an unqualified DimensionName reference, and under a measure group it is a
            // namespaced Dimensions element. Anything else falls back to the base name.
            if ((this.ParentItem is CubeCache && this.BoundXObject.PropertyName == "Dimensions") 
                || this.BoundXObject.PropertyName == null)
            {
                XName xName = null;
                // VirtualDimensionCache is tested first. Since this is always a DimensionCache,
                // the following branch catches every other instance, so xName is never null when
                // returned.
                if (this is VirtualDimensionCache)
                {
                    xName = XName.Get("VirtualDimensionCache", "http://schemas.vivid.example/VividCubeModel.xsd");
                }
                else if (this is DimensionCache)
                {
                    xName = XName.Get("Dimension", "http://schemas.vivid.example/VividCubeModel.xsd");
                }

                return xName;
            }
            else if (this.ParentItem is AttributeCache && this.BoundXObject.PropertyName == "Dimension")
            {
                XName xName = XName.Get("DimensionName");
                return xName;
            }
            else if (this.ParentItem is MeasureGroupCache && this.BoundXObject.PropertyName == "Dimensions")
            {
                XName xName = XName.Get("Dimensions", "http://schemas.vivid.example/VividCubeModel.xsd");
                return xName;
            }

            return base.GetXObjectName();
        }

        /// <summary>
        /// Used to determine boundaries of scope while binding.
        /// </summary>
        /// <returns>Collection of scopeboundaries.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Each call returns a new single-entry list holding this node's ScopeBoundary.
            return new List<IScopeBoundary> { this.ScopeBoundary };
        }

        /// <summary>
        /// Creates a new deep copy of this node and all its descendents with no parent.
        /// </summary>
        /// <returns>A new deep copy of this node and all its descendents with no parent.</returns>
        public override IFrameworkItem Duplicate()
        {
            // Keeps the current ParentItem as the copy's parent and reaches the mapping overload
            // with an empty old-to-new dictionary.
            return this.Duplicate(this.ParentItem);
        }

        /// <summary>
        /// Creates a new deep copy of this node and all its descendents with a mapping
        /// of old to new nodes.
        /// </summary>
        /// <param name="duplicateMapping">The mapping of old to new nodes.</param>
        /// <returns>A new deep copy of this node and all its descendents with a mapping
        /// of old to new nodes.</returns>
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Call overridden function.
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Creates a new deep copy of this node and all its descendents with the given parent.
        /// </summary>
        /// <param name="parentItem">The parent of the duplicated item.</param>
        /// <returns>A new deep copy of this node and all its descendents with the given parent.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Creates a new deep copy of this node and all its descendents with
        /// the given parent and mapping of old to new nodes.
        /// </summary>
        /// <param name="parentItem">The parent of the duplicated item.</param>
        /// <param name="duplicateMapping">The mapping of old to new nodes.</param>
        /// <returns>A new deep copy of this node and all its descendents with
        /// the given parent and mapping of old to new nodes.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The next two lines need this call to leave an entry for this node in
            // duplicateMapping; otherwise the indexer throws KeyNotFoundException. The content is
            // then copied into that mapped target, and the same target is returned.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// Duplicates this node into the target item.
        /// </summary>
        /// <param name="targetItem">The node to make a duplicate copy into.</param>
        /// <param name="duplicateMapping">The mapping of old to new nodes.</param>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Call contained property duplicator.
            base.DuplicateInto(targetItem, duplicateMapping);

            // Check the type of the target node.
            if (targetItem == null || !typeof(DimensionCache).IsAssignableFrom(targetItem.GetType()))
            {
                // Reached only after the base copy has already written into targetItem. A null
                // target, or one that is neither a DimensionCache nor a subclass of it, stops here
                // before WriteEnabled is copied.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Cast the target node
            DimensionCache castedItem = (DimensionCache)targetItem;

            // Still have to do value properties
            castedItem.WriteEnabled = this.WriteEnabled;
        }

        /// <summary>
        /// Duplicates this node and creates a husk by returning a new node of the same type that has no data.
        /// </summary>
        /// <param name="parentItem">The ParentItem for the new copy of this node.</param>
        /// <returns>A husk of this node and all its descendents with the given parent and mapping of old to new nodes.</returns>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk keeps base defaults and no copied data. Only the binding's PropertyName is
            // carried over, so GetXObjectName picks the same element name for it.
            DimensionCache returnItem = new DimensionCache(parentItem);
            returnItem.BoundXObject.PropertyName = this.BoundXObject.PropertyName;
            return returnItem;
        }

        /// <summary>
        /// Creates a new node of this type with the specified parent.
        /// </summary>
        /// <param name="parentItem">The ParentItem for the new node.</param>
        public DimensionCache(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // New dimensions start with an Unassigned custom type before the custom initialization
            // hook runs.
            this.DimensionTypeCustom = DimensionCacheType.Unassigned;
            this.InitializeAstNode();
        }
        
        /// <summary>
        /// Creates a new DimensionCache object from a dimension schema row.
        /// </summary>
        /// <param name="row">The dimension schema row.</param>
        /// <param name="cube">The parent Cube object.</param>
        /// <param name="cubeDef">The Adomd client cube definition.</param>
        public DimensionCache(DataRow row, CubeCache cube, CubeDef cubeDef)
            : this(cube)
        {
	        // A null row leaves the node with only the defaults from the parent constructor and
	        // loads no hierarchies.
	        if (row != null)
            {
                // Each cell goes through ToString, so a DBNull cell becomes an empty string rather
                // than throwing.
                this.Caption = row["DIMENSION_CAPTION"].ToString();
                this.Description = row["DESCRIPTION"].ToString();
                this.NonUniqueName = row["DIMENSION_NAME"].ToString();
                // Name holds the unique name, which the schema queries below and GetCubeDimension
                // rely on; NonUniqueName holds the plain name.
                this.Name = row["DIMENSION_UNIQUE_NAME"].ToString();

                // Parsed with the invariant culture, and a non-numeric cell leaves DimensionType
                // unchanged. For example, "1" becomes Time, "6" becomes Accounts, and 4 or 99 fall
                // through to Unknown.
                if (int.TryParse(row["DIMENSION_TYPE"].ToString(),  NumberStyles.Integer, CultureInfo.InvariantCulture, out int intDimensionType))
                {
                    this.DimensionType = DimensionTypeValueConverter(intDimensionType);
                }

                // Attribute hierarchies load before user hierarchies, so they come first among
                // Children. Both loads apply the cube's IsObscured flag.
                this.LoadAttributeHierarchies(this.Name, cubeDef, cube.IsObscured);
                this.LoadHierarchies(this.Name, cubeDef, cube.IsObscured);
            }
        }

        /// <summary>
        /// Creates a new DimensionCache object from an Adomd client Dimension object.
        /// </summary>
        /// <param name="dimension">An Adomd client Dimension object.</param>
        /// <param name="cube">The parent Cube object.</param>
        public DimensionCache(Microsoft.AnalysisServices.AdomdClient.Dimension dimension, CubeCache cube)
            : this(cube)
        {
            this.Caption = dimension.Caption;
            this.Description = dimension.Description;
            this.NonUniqueName = dimension.Name;
            this.Name = dimension.UniqueName;
            // Goes through the setter, and because the field starts false, only a true value marks
            // WriteEnabled as explicitly set.
            this.WriteEnabled = dimension.WriteEnabled;
            this.DimensionType = DimensionTypeEnumConverter(dimension.DimensionType);

            // This path takes every attribute hierarchy without the [Measures] or parent-child
            // checks of the row path. Its user-hierarchy load also keeps parent-child hierarchies.
            this.LoadAttributeHierarchies(dimension.AttributeHierarchies);
            this.LoadHierarchies(dimension.Hierarchies);
        }

        /// <summary>
        /// Builds a node without server metadata: caption, description and both names all take the
        /// given name, and no hierarchies are loaded.
        /// </summary>
        public DimensionCache(CubeCache cube, string name)
            : this(cube)
        {
            this.Caption = name;
            this.Description = name;
            this.NonUniqueName = name;
            this.Name = name;
        }

        public Microsoft.AnalysisServices.AdomdClient.Dimension GetCubeDimension()
        {
            // Every link of the chain is checked, so a missing cube, manager, definition or
            // dimension collection returns null instead of throwing. Only a non-null result is
            // kept, so a failed lookup is retried on the next call. The search uses the unique
            // name after Helper.StripBrackets.
            if (_cubeDimension==null  && this.Cube!=null && this.Cube.PivotTableManager!=null && this.Cube.PivotTableManager.CubeDef!=null && this.Cube.PivotTableManager.CubeDef.Dimensions != null)
                _cubeDimension = this.Cube.PivotTableManager.CubeDef.Dimensions.Find(Helper.StripBrackets(this.Name));

            return _cubeDimension;
        }

        public string OriginalName
        {
            get
            {
                return _originalName;
            }
            set
            {
                // An unchanged value returns early, so the mapping is rewritten only on a real
                // change.
                if (_originalName != value)
                {
                    _originalName = value;
                    string outVaule;
                    // The key joins worksheet, pivot table and unique name with ":?:". For
                    // worksheet "Sheet1", pivot table "PivotTable1" and name "[Date]", the key is
                    // "Sheet1:?:PivotTable1:?:[Date]". Cube, its PivotTableManager, and that
                    // manager's worksheet and pivot table must all be set, because none of them is
                    // null-checked.
                    string filterName = String.Format(CultureInfo.CurrentCulture, "{0}:?:{1}:?:{2}", this.Cube.PivotTableManager.Worksheet.Name, this.Cube.PivotTableManager.PivotTableExcel.Name, this.Name);
                    // Any existing entry is removed first so the Add below never meets an existing
                    // key. The stored value is the non-unique name, not the value just assigned.
                    if (VividAddIn.WorkbookContextIsHiddenMapping[this.Cube.Workbook].TryGetValue(filterName, out outVaule))
                    {
                        VividAddIn.WorkbookContextIsHiddenMapping[this.Cube.Workbook].Remove(filterName);
                    }
                    VividAddIn.WorkbookContextIsHiddenMapping[this.Cube.Workbook].Add(filterName, this.NonUniqueName);

                    OnPropertyChanged("OriginalName");
                }
            }
        }

        /// <summary>
        /// Queries a schema rowset for one dimension of the cube, restricted by cube name,
        /// dimension unique name and hierarchy origin. Any exception, whether from building
        /// restrictions or from the server, is swallowed and reported as null, which both callers
        /// treat as having no hierarchies.
        /// </summary>
        private static DataSet GetSchemaSet(CubeDef cube, string schemaSet, string dimensionUniqueName, HierarchyOriginRestriction origin, bool isObscured)
        {
            try
            {
                // Cube name restriction
                AdomdRestriction cubeRestriction = new AdomdRestriction("CUBE_NAME", cube.Name);

                // Dimension unique name restriction
                AdomdRestriction dimensionRestriction = new AdomdRestriction("DIMENSION_UNIQUE_NAME", dimensionUniqueName);

                uint originRestrictionValue;

                // The origin restriction is a bit mask. All, and any value not listed, ORs the
                // user and attribute flags so that both kinds come back in one query.
                switch (origin)
                {
                    case HierarchyOriginRestriction.Attribute:
                        originRestrictionValue = (uint)HierarchyOrigin.AttributeHierarchy;
                        break;
                    case HierarchyOriginRestriction.User:
                        originRestrictionValue = (uint)HierarchyOrigin.UserHierarchy;
                        break;
                    case HierarchyOriginRestriction.All:
                    default:
                        originRestrictionValue = (uint)HierarchyOrigin.UserHierarchy | (uint)HierarchyOrigin.AttributeHierarchy;
                        break;
                }

                AdomdRestriction restrictionOrigin = new AdomdRestriction("HIERARCHY_ORIGIN", originRestrictionValue);

                AdomdRestrictionCollection restrictions = new AdomdRestrictionCollection();
                restrictions.Add(cubeRestriction);
                restrictions.Add(dimensionRestriction);
                restrictions.Add(restrictionOrigin);

                // Only obscured cubes narrow the result by hierarchy visibility; for other cubes
                // no visibility restriction is sent.
                if (isObscured)
                {
                    AdomdRestriction restrictionHierarchyVisiability = new AdomdRestriction("HIERARCHY_VISIBILITY", 3);
                    restrictions.Add(restrictionHierarchyVisiability);
                }

                return cube.ParentConnection.GetSchemaDataSet(schemaSet, restrictions);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void LoadAttributeHierarchies(string dimensionUniqueName, CubeDef cubeDef, bool isObscured)
        {
            // Requests attribute-origin hierarchies only. A null result, or one without a table,
            // leaves the dimension without attribute children.
            DataSet dsAttributeHierarchies = GetSchemaSet(cubeDef, "MDSCHEMA_HIERARCHIES", dimensionUniqueName, HierarchyOriginRestriction.Attribute, isObscured);
            // Check to see if hierarchy data existed in cube.
            if (dsAttributeHierarchies == null || dsAttributeHierarchies.Tables.Count < 1)
            {
                return;
            }

            DataTable dtHierarchies = dsAttributeHierarchies.Tables[0];

            foreach (DataRow hierarchyRow in dtHierarchies.Rows)
            {
                // The measures pseudo-hierarchy is skipped by name. A parent-child hierarchy is
                // dropped only after its AttributeCache has been built, because the check reads
                // that object's HierarchyType.
                if (hierarchyRow["HIERARCHY_UNIQUE_NAME"].ToString() == "[Measures]")
                {
                    continue;
                }

                AttributeCache newAttribute = new AttributeCache(hierarchyRow, this);

                if (newAttribute.HierarchyType == HierarchyOrigin.ParentChildHierarchy)
                {
                    continue;
                }

                // Items without a display folder go straight under the dimension; the rest are
                // placed by AddItemToDisplayFolders.
                if (string.IsNullOrEmpty(newAttribute.DisplayFolder))
                {
                    this.Children.Add(newAttribute);
                }
                else
                {
                    AddItemToDisplayFolders(newAttribute);
                }
            }
        }

        private void LoadHierarchies(string dimensionUniqueName, CubeDef cubeDef, bool isObscured)
        {
            // Requests user-origin hierarchies only. Each row becomes a HierarchyCache, which also
            // receives the cube definition and the obscured flag.
            DataSet dsHierarchies = GetSchemaSet(cubeDef, "MDSCHEMA_HIERARCHIES", dimensionUniqueName, HierarchyOriginRestriction.User, isObscured);
            // Check to see if hierarchy data existed in cube.
            if (dsHierarchies == null || dsHierarchies.Tables.Count < 1)
            {
                return;
            }

            DataTable dtHierarchies = dsHierarchies.Tables[0];

            foreach (DataRow hierarchyRow in dtHierarchies.Rows)
            {
                HierarchyCache newHierarchy = new HierarchyCache(hierarchyRow, this, cubeDef, isObscured);
                
                if (string.IsNullOrEmpty(newHierarchy.DisplayFolder))
                {
                    this.Children.Add(newHierarchy);
                }
                else
                {
                    AddItemToDisplayFolders(newHierarchy);
                }
            }
        }

        private void LoadAttributeHierarchies(HierarchyCollection attributeHierarchies)
        {
            // Every hierarchy in the collection becomes an AttributeCache and is placed by display
            // folder in the same way as on the schema path.
            foreach (Microsoft.AnalysisServices.AdomdClient.Hierarchy hierarchy in attributeHierarchies)
            {
                AttributeCache newHierarchy = new AttributeCache(hierarchy, this);

                if (string.IsNullOrEmpty(newHierarchy.DisplayFolder))
                {
                    this.Children.Add(newHierarchy);
                }
                else
                {
                    AddItemToDisplayFolders(newHierarchy);
                }
            }
        }

        private void LoadHierarchies(HierarchyCollection hierarchies)
        {
            foreach (Microsoft.AnalysisServices.AdomdClient.Hierarchy hierarchy in hierarchies)
            {
                // Only user and parent-child hierarchies are kept; attribute hierarchies in this
                // collection are skipped.
                if (hierarchy.HierarchyOrigin == HierarchyOrigin.UserHierarchy || hierarchy.HierarchyOrigin == HierarchyOrigin.ParentChildHierarchy)
                {
                    HierarchyCache newHierarchy = new HierarchyCache(hierarchy, this);

                    if (string.IsNullOrEmpty(newHierarchy.DisplayFolder))
                    {
                        this.Children.Add(newHierarchy);
                    }
                    else
                    {
                        AddItemToDisplayFolders(newHierarchy);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the numeric DIMENSION_TYPE column. 0, and any code not listed such as 4 or a
        /// negative number, gives Unknown. For example, 16 yields BillOfMaterials.
        /// </summary>
        public static DimensionCacheType DimensionTypeValueConverter(int type)
        {
            switch (type)
            {
                case (int)DimensionTypeEnum.Other:
                    return DimensionCacheType.Other;
                case (int)DimensionTypeEnum.Time:
                    return DimensionCacheType.Time;
                case (int)DimensionTypeEnum.Measure:
                    return DimensionCacheType.Measure;
                case (int)DimensionTypeEnum.Quantitative:
                    return DimensionCacheType.Quantitative;
                case (int)DimensionTypeEnum.Account:
                    return DimensionCacheType.Accounts;
                case (int)DimensionTypeEnum.Customer:
                    return DimensionCacheType.Customers;
                case (int)DimensionTypeEnum.Product:
                    return DimensionCacheType.Products;
                case (int)DimensionTypeEnum.Scenario:
                    return DimensionCacheType.Scenario;
                case (int)DimensionTypeEnum.Utility:
                    return DimensionCacheType.Utility;
                case (int)DimensionTypeEnum.Currency:
                    return DimensionCacheType.Currency;
                case (int)DimensionTypeEnum.Rates:
                    return DimensionCacheType.Rates;
                case (int)DimensionTypeEnum.Channel:
                    return DimensionCacheType.Channel;
                case (int)DimensionTypeEnum.Promotion:
                    return DimensionCacheType.Promotion;
                case (int)DimensionTypeEnum.Organization:
                    return DimensionCacheType.Organization;
                case (int)DimensionTypeEnum.BillOfMaterials:
                    return DimensionCacheType.BillOfMaterials;
                case (int)DimensionTypeEnum.Geography:
                    return DimensionCacheType.Geography;
                case (int)DimensionTypeEnum.Unknown:
                default:
                    return DimensionCacheType.Unknown;
            }
        }

        /// <summary>
        /// Maps the ADOMD.NET enum onto the same target set as DimensionTypeValueConverter.
        /// Singular names map to plural cache names (Account to Accounts, Customer to Customers,
        /// Product to Products), and any other member gives Unknown.
        /// </summary>
        public static DimensionCacheType DimensionTypeEnumConverter(DimensionTypeEnum type)
        {
            switch (type)
            {
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Account:
                    return DimensionCacheType.Accounts;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.BillOfMaterials:
                    return DimensionCacheType.BillOfMaterials;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Channel:
                    return DimensionCacheType.Channel;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Currency:
                    return DimensionCacheType.Currency;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Customer:
                    return DimensionCacheType.Customers;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Geography:
                    return DimensionCacheType.Geography;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Measure:
                    return DimensionCacheType.Measure;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Organization:
                    return DimensionCacheType.Organization;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Other:
                    return DimensionCacheType.Other;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Product:
                    return DimensionCacheType.Products;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Promotion:
                    return DimensionCacheType.Promotion;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Quantitative:
                    return DimensionCacheType.Quantitative;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Rates:
                    return DimensionCacheType.Rates;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Scenario:
                    return DimensionCacheType.Scenario;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Time:
                    return DimensionCacheType.Time;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Unknown:
                    return DimensionCacheType.Unknown;
                case Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum.Utility:
                    return DimensionCacheType.Utility;
                default:
                    return DimensionCacheType.Unknown;
            }
        }

        /// <summary>
        /// Returns null when the node has no cube. Otherwise it builds a new list, possibly empty,
        /// on every read.
        /// </summary>
        public IList<MeasureGroupCache> MeasureGroups
        {
            get
            {
                if (this.Cube == null)
                {
                    return null;
                }

                var measureGroups = new List<MeasureGroupCache>();

                // Only entries of Cube.Measures that are MeasureGroupCache instances are
                // considered.
                foreach (MeasureCache measureCache in this.Cube.Measures)
                {
                    MeasureGroupCache measureGroup = measureCache as MeasureGroupCache;
                    if (measureGroup == null)
                    {
                        continue;
                    }

                    foreach (DimensionCache dim in measureGroup.Dimensions)
                    {
                        // Matching is by reference, so a separate but equal-looking copy of this
                        // dimension does not count.
                        if (dim != this)
                        {
                            continue;
                        }
                        
                        measureGroups.Add(measureGroup);
                        // Stops at the first match, so a group that lists this dimension twice is
                        // still added only once.
                        break;
                    }
                }

                return measureGroups;
            }
        }
    }
}
