/*
 * Caches one cube hierarchy's metadata and keeps it in sync with the element it is bound to in the
 * markup file. An instance is built from one of three sources: a schema row, a client Hierarchy
 * object, or just a name under a cube. Each bound property setter raises change notifications and
 * marks the value as explicitly set. The matching _EmitSingletonXml method later writes only
 * explicitly set values back to the bound element. Members are not read at construction; they are
 * fetched from the server only when PopulateMembers or PopulateSpecificMember is called, using the
 * cube's pivot-table connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AnalysisServices.AdomdClient;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.Markup;
using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Model
{
	/// <summary>
	/// Serialized through the schema binding named in the attribute, with no element prefix; member
	/// lists live in _members while the properties describe the hierarchy itself.
	/// </summary>
	[AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
	public class AttributeCache : DimensionItemCache
		, IHasMembers
	{
		/// <summary>
		/// Backing store for Members, shared by PopulateSpecificMember and
		/// LevelCache.PopulateMembers; created once and never replaced, so callers holding the
		/// collection see later additions.
		/// </summary>
		private readonly VulcanCollection<LevelMemberCache> _members = new VulcanCollection<LevelMemberCache>();

		public AttributeCache(IFrameworkItem parentItem)
			: base(parentItem)
		{
			// The parameterless and parent constructors both run the same initialization, so every
			// construction path ends in the same state.
			InitializeAstNode();
		}

		public AttributeCache()
		{
			InitializeAstNode();
		}

		/// <summary>
		/// The dimension to which this attribute hierarchy belongs.
		/// </summary>
		private Ixvatro.Vivid.Model.DimensionCache _dimension;
		/// <summary>
		/// Reference property serialized as the DimensionName attribute; the setter keeps the
		/// dimension's back-references in step with the current value.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[AstXNameBinding("DimensionName", PropertyRole.ReferenceName, SchemaType.Attribute, false)]
		[System.ComponentModel.DisplayName("Dimension")]
		public Ixvatro.Vivid.Model.DimensionCache Dimension
		{
		    get { return _dimension; }
		    set
		    {
		        // Writes are ignored on read-only nodes unless the global override is on, so a
		        // rejected assignment leaves the old value without any error.
		        if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || IsAstNodeReadOnly != true)
		        {
		            // With the change infrastructure off, the value is stored with no reference
		            // bookkeeping and no notifications.
		            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
		            {
		                _dimension = value;
		                return;
		            }
		            
		            // Assigning the same dimension again is a no-op, so no duplicate Reference
		            // call is recorded.
		            if (_dimension != value)
		            {
		                if (_dimension != null)
		                {
		                    // The old dimension is released before the new one is referenced, so
		                    // at no point does this item hold references on both.
		                    _dimension.Unreference(this, "Dimension");
		                }

		                var oldValue = _dimension;
		                _dimension = value;

		                if (_dimension != null)
		                {
		                    _dimension.Reference(this, "Dimension");
		                }
		                // Notification carries both old and new values and fires only after the
		                // reference bookkeeping is complete.
		                VulcanOnPropertyChanged("Dimension", oldValue, _dimension);


		                if (PropertyChangeNotificationTarget != null)
		                {
		                    PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
		                        this, new System.ComponentModel.PropertyChangedEventArgs("Dimension"));
		                }
		            }
		        }
		    }
		}

		/// <summary>
		/// The full name of the level of the dimension.
		/// </summary>
		private string _levelName;

		/// <summary>
		/// Stays false until a real change goes through the notifying path;
		/// LevelName_EmitSingletonXml writes the attribute only when this is true.
		/// </summary>
		private bool _isLevelNameExplicitlySet;

		/// <summary>
		/// Counts every permitted assignment, including ones that leave the value unchanged or
		/// bypass notifications.
		/// </summary>
		private int _countSetLevelName;
		[AstXNameBinding("LevelName", PropertyRole.SingleProperty, SchemaType.Attribute, false)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DisplayName("Level Name")]
		public string LevelName
		{
		    get { return _levelName; }
		    set
		    {
		        if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || IsAstNodeReadOnly != true)
		        {
		            // Incremented before the equality check, so setting the same value still
		            // counts as an assignment.
		            _countSetLevelName++;
		            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
		            {
		                // This path does not set _isLevelNameExplicitlySet, so a value stored
		                // while the infrastructure is off is not emitted to markup.
		                _levelName = value;
		                return;
		            }
		            
		            if (_levelName != value)
		            {
		                // Inform all affected items
		                var oldValue = _levelName;
		                _levelName = value;
		                // Only a real change sets the flag; assigning a value equal to the current
		                // one, such as null on a new item, leaves the attribute unwritten.
		                _isLevelNameExplicitlySet = true;
		                VulcanOnPropertyChanged("LevelName", oldValue, _levelName);


		                if (PropertyChangeNotificationTarget != null)
		                {
		                    PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
		                        this, new System.ComponentModel.PropertyChangedEventArgs("LevelName"));
		                }
		            }
		        }
		    }
		}

		/// <summary>
		/// Indicates if this is a user-hierarchy or an attribute-hierarchy.
		/// </summary>
		private HierarchyOrigin _hierarchyType;

		private bool _isHierarchyTypeExplicitlySet;

		private int _countSetHierarchyType;
		/// <summary>
		/// Follows the same guard, counter and explicit-set pattern as LevelName; as an enum it is
		/// never removed from markup, only written once explicitly set.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DisplayName("Hierarchy Type")]
		[AstXNameBinding("HierarchyType", PropertyRole.SingleProperty, SchemaType.Attribute, false)]
		public HierarchyOrigin HierarchyType
		{
		    get { return _hierarchyType; }
		    set
		    {
		        if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || IsAstNodeReadOnly != true)
		        {
		            _countSetHierarchyType++;
		            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
		            {
		                _hierarchyType = value;
		                return;
		            }
		            
		            if (_hierarchyType != value)
		            {
		                // Inform all affected items
		                var oldValue = _hierarchyType;
		                _hierarchyType = value;
		                _isHierarchyTypeExplicitlySet = true;
		                VulcanOnPropertyChanged("HierarchyType", oldValue, _hierarchyType);


		                if (PropertyChangeNotificationTarget != null)
		                {
		                    PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
		                        this, new System.ComponentModel.PropertyChangedEventArgs("HierarchyType"));
		                }
		            }
		        }
		    }
		}

		/// <summary>
		/// Total number of members in the attribute.
		/// </summary>
		private long _estimatedLevelMembersCount;

		private bool _isEstimatedLevelMembersCountExplicitlySet;

		private int _countSetEstimatedLevelMembersCount;
		/// <summary>
		/// A long, so cardinalities above the int range fit, though both constructors fill it from
		/// int-typed sources.
		/// </summary>
		[System.ComponentModel.DisplayName("Estimated Level Members Count")]
		[AstXNameBinding("EstimatedLevelMembersCount", PropertyRole.SingleProperty, SchemaType.Attribute, false)]
		[System.ComponentModel.Browsable(true)]
		public long EstimatedLevelMembersCount
		{
		    get { return _estimatedLevelMembersCount; }
		    set
		    {
		        if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || IsAstNodeReadOnly != true)
		        {
		            _countSetEstimatedLevelMembersCount++;
		            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
		            {
		                _estimatedLevelMembersCount = value;
		                return;
		            }
		            
		            if (_estimatedLevelMembersCount != value)
		            {
		                // Inform all affected items
		                var oldValue = _estimatedLevelMembersCount;
		                _estimatedLevelMembersCount = value;
		                _isEstimatedLevelMembersCountExplicitlySet = true;
		                VulcanOnPropertyChanged("EstimatedLevelMembersCount", oldValue, _estimatedLevelMembersCount);


		                if (PropertyChangeNotificationTarget != null)
		                {
		                    PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
		                        this, new System.ComponentModel.PropertyChangedEventArgs("EstimatedLevelMembersCount"));
		                }
		            }
		        }
		    }
		}

		/// <summary>
		/// Represents the default member that appears when the dimension is displayed in an MDX query.
		/// </summary>
		private string _defaultMember;

		private bool _isDefaultMemberExplicitlySet;

		private int _countSetDefaultMember;
		/// <summary>
		/// Same pattern as LevelName; a null value removes the DefaultMember attribute when
		/// emitted.
		/// </summary>
		[System.ComponentModel.DisplayName("Default Member")]
		[AstXNameBinding("DefaultMember", PropertyRole.SingleProperty, SchemaType.Attribute, false)]
		[System.ComponentModel.Browsable(true)]
		public string DefaultMember
		{
		    get { return _defaultMember; }
		    set
		    {
		        if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || IsAstNodeReadOnly != true)
		        {
		            _countSetDefaultMember++;
		            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
		            {
		                _defaultMember = value;
		                return;
		            }
		            
		            if (_defaultMember != value)
		            {
		                // Inform all affected items
		                var oldValue = _defaultMember;
		                _defaultMember = value;
		                _isDefaultMemberExplicitlySet = true;
		                VulcanOnPropertyChanged("DefaultMember", oldValue, _defaultMember);


		                if (PropertyChangeNotificationTarget != null)
		                {
		                    PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
		                        this, new System.ComponentModel.PropertyChangedEventArgs("DefaultMember"));
		                }
		            }
		        }
		    }
		}

		/// <summary>
		/// Indicates if the attribute has an all level.
		/// </summary>
		private bool _defaultMemberIsAll;

		private bool _isDefaultMemberIsAllExplicitlySet;

		private int _countSetDefaultMemberIsAll;
		/// <summary>
		/// Same setter pattern; the value is emitted in lower case to match schema boolean text.
		/// </summary>
		[AstXNameBinding("DefaultMemberIsAll", PropertyRole.SingleProperty, SchemaType.Attribute, false)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DisplayName("Default Member Is All")]
		public bool DefaultMemberIsAll
		{
		    get { return _defaultMemberIsAll; }
		    set
		    {
		        if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || IsAstNodeReadOnly != true)
		        {
		            _countSetDefaultMemberIsAll++;
		            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
		            {
		                _defaultMemberIsAll = value;
		                return;
		            }
		            
		            if (_defaultMemberIsAll != value)
		            {
		                // Inform all affected items
		                var oldValue = _defaultMemberIsAll;
		                _defaultMemberIsAll = value;
		                _isDefaultMemberIsAllExplicitlySet = true;
		                VulcanOnPropertyChanged("DefaultMemberIsAll", oldValue, _defaultMemberIsAll);


		                if (PropertyChangeNotificationTarget != null)
		                {
		                    PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
		                        this, new System.ComponentModel.PropertyChangedEventArgs("DefaultMemberIsAll"));
		                }
		            }
		        }
		    }
		}

		/// <summary>
		/// Represents the number of levels contained in the hierarchy.
		/// </summary>
		private int _numberOfLevels;

		private bool _isNumberOfLevelsExplicitlySet;

		private int _countSetNumberOfLevels;
		/// <summary>
		/// Same setter pattern; the Hierarchy-based constructor fills it from the level count,
		/// while the schema-row constructor leaves it at zero.
		/// </summary>
		[AstXNameBinding("NumberOfLevels", PropertyRole.SingleProperty, SchemaType.Attribute, false)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DisplayName("Number Of Levels")]
		public int NumberOfLevels
		{
		    get { return _numberOfLevels; }
		    set
		    {
		        if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || IsAstNodeReadOnly != true)
		        {
		            _countSetNumberOfLevels++;
		            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
		            {
		                _numberOfLevels = value;
		                return;
		            }
		            
		            if (_numberOfLevels != value)
		            {
		                // Inform all affected items
		                var oldValue = _numberOfLevels;
		                _numberOfLevels = value;
		                _isNumberOfLevelsExplicitlySet = true;
		                VulcanOnPropertyChanged("NumberOfLevels", oldValue, _numberOfLevels);


		                if (PropertyChangeNotificationTarget != null)
		                {
		                    PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
		                        this, new System.ComponentModel.PropertyChangedEventArgs("NumberOfLevels"));
		                }
		            }
		        }
		    }
		}

		/// <summary>
		/// Copies all properties from a given object into the current instance.
		/// </summary>
		/// <param name="frameworkItem"></param>
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			// The base class copies its own properties first; the rest is copied only when the
			// source is also an AttributeCache, otherwise this part is silently skipped.
			base.CopyFrom(frameworkItem, unboundReferences);
			var typedItem = frameworkItem as AttributeCache;

			if (typedItem != null)
			{
				// Assigning through the setters means the read-only guard, reference bookkeeping
				// and notifications all apply to the copy.
				Dimension = typedItem.Dimension;
				LevelName = typedItem.LevelName;
				HierarchyType = typedItem.HierarchyType;
				EstimatedLevelMembersCount = typedItem.EstimatedLevelMembersCount;
				DefaultMember = typedItem.DefaultMember;
				DefaultMemberIsAll = typedItem.DefaultMemberIsAll;
				NumberOfLevels = typedItem.NumberOfLevels;
			}
		}

		/// <summary>
		/// Merges all properties from a given object into the current instance.
		/// </summary>
		/// <param name="frameworkItem"></param>
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// Bindings are read before base.MergeFrom runs so they reflect the source's pending
			// references as they were on entry.
			var bindings = unboundReferences[frameworkItem];
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			var typedItem = frameworkItem as AttributeCache;
			if (typedItem != null)
			{
				if (typedItem.Dimension != null)
				{
					Dimension = typedItem.Dimension;
				}
				else
				{
					// A null source dimension clears ours only when no unbound reference to
					// Dimension is pending; otherwise the current value is kept for later
					// resolution.
					if (bindings.Any(item => item.BoundProperty.Name == "Dimension") == false)
					{
						Dimension = null;
					}
				}
				// Uses this item's own bound element; when it is not an element, the annotation
				// steps are skipped but values are still merged.
				var element = BoundXObject.XObject as XElement;
				var xName = XName.Get("LevelName");
				if (element != null)
				{
					var attribute = element.Attribute(xName);
					if (attribute != null)
					{
						// Each XML attribute is re-annotated to point at this item before its
						// value is assigned, so the markup maps back to the merged item rather
						// than the source.
						attribute.RemoveAnnotations<IFrameworkItem>();
						attribute.AddAnnotation(this);
					}
				}
				LevelName = typedItem.LevelName;
				xName = XName.Get("HierarchyType");
				if (element != null)
				{
					var attribute = element.Attribute(xName);
					if (attribute != null)
					{
						attribute.RemoveAnnotations<IFrameworkItem>();
						attribute.AddAnnotation(this);
					}
				}
				HierarchyType = typedItem.HierarchyType;
				xName = XName.Get("EstimatedLevelMembersCount");
				if (element != null)
				{
					var attribute = element.Attribute(xName);
					if (attribute != null)
					{
						attribute.RemoveAnnotations<IFrameworkItem>();
						attribute.AddAnnotation(this);
					}
				}
				EstimatedLevelMembersCount = typedItem.EstimatedLevelMembersCount;
				xName = XName.Get("DefaultMember");
				if (element != null)
				{
					var attribute = element.Attribute(xName);
					if (attribute != null)
					{
						attribute.RemoveAnnotations<IFrameworkItem>();
						attribute.AddAnnotation(this);
					}
				}
				DefaultMember = typedItem.DefaultMember;
				xName = XName.Get("DefaultMemberIsAll");
				if (element != null)
				{
					var attribute = element.Attribute(xName);
					if (attribute != null)
					{
						attribute.RemoveAnnotations<IFrameworkItem>();
						attribute.AddAnnotation(this);
					}
				}
				DefaultMemberIsAll = typedItem.DefaultMemberIsAll;
				xName = XName.Get("NumberOfLevels");
				if (element != null)
				{
					var attribute = element.Attribute(xName);
					if (attribute != null)
					{
						attribute.RemoveAnnotations<IFrameworkItem>();
						attribute.AddAnnotation(this);
					}
				}
				NumberOfLevels = typedItem.NumberOfLevels;
			}
		}

		/// <summary>
		/// Emits the XML which the corresponds to the provided <paramref name="action"/>.
		/// </summary>
		/// <param name="action">The action to emit Xml for.</param>
		/// <param name="bimlFileManager"></param>
		public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
		{
			// The base class handles its own properties first; then the action's property name
			// picks at most one local emitter, and unknown names emit nothing here.
			base.EmitXmlForAction(action, bimlFileManager);

			if (action.PropertyName == "Dimension")
			{
				Dimension_EmitSingletonXml();
			}

			if (action.PropertyName == "LevelName")
			{
				LevelName_EmitSingletonXml();
			}

			if (action.PropertyName == "HierarchyType")
			{
				HierarchyType_EmitSingletonXml();
			}

			if (action.PropertyName == "EstimatedLevelMembersCount")
			{
				EstimatedLevelMembersCount_EmitSingletonXml();
			}

			if (action.PropertyName == "DefaultMember")
			{
				DefaultMember_EmitSingletonXml();
			}

			if (action.PropertyName == "DefaultMemberIsAll")
			{
				DefaultMemberIsAll_EmitSingletonXml();
			}

			if (action.PropertyName == "NumberOfLevels")
			{
				NumberOfLevels_EmitSingletonXml();
			}
		}

		/// <summary>
		/// Emits the XML for a specific property.
		/// </summary>
		/// <param name="propertyName">The name of the property to emit XML for.</param>
		/// <param name="index"></param>
		public override void EmitXmlForProperty(string propertyName, int index)
		{
			// Same name-based dispatch as EmitXmlForAction; index is passed only to the base and
			// not used locally.
			base.EmitXmlForProperty(propertyName, index);

			if (propertyName == "Dimension")
			{
				Dimension_EmitSingletonXml();
			}

			if (propertyName == "LevelName")
			{
				LevelName_EmitSingletonXml();
			}

			if (propertyName == "HierarchyType")
			{
				HierarchyType_EmitSingletonXml();
			}

			if (propertyName == "EstimatedLevelMembersCount")
			{
				EstimatedLevelMembersCount_EmitSingletonXml();
			}

			if (propertyName == "DefaultMember")
			{
				DefaultMember_EmitSingletonXml();
			}

			if (propertyName == "DefaultMemberIsAll")
			{
				DefaultMemberIsAll_EmitSingletonXml();
			}

			if (propertyName == "NumberOfLevels")
			{
				NumberOfLevels_EmitSingletonXml();
			}
		}

		/// <summary>
		/// Emits all Xml.
		/// </summary>
		public override void EmitAllXml(BimlFileManager bimlFileManager)
		{
			// Rewrites every local property, though each emitter still skips values that were
			// never explicitly set.
			base.EmitAllXml(bimlFileManager);
			Dimension_EmitSingletonXml();
			LevelName_EmitSingletonXml();
			HierarchyType_EmitSingletonXml();
			EstimatedLevelMembersCount_EmitSingletonXml();
			DefaultMember_EmitSingletonXml();
			DefaultMemberIsAll_EmitSingletonXml();
			NumberOfLevels_EmitSingletonXml();
		}

		    /// <summary>
		    /// DimensionName is removed when no dimension is set; otherwise it gets the least
		    /// qualified name that resolves to the dimension from this item.
		    /// </summary>
		    private void Dimension_EmitSingletonXml()
		    {
		        var xObject = BoundXObject.XObject as XElement;
		        if (xObject != null)
		        {
		            if (Dimension == null)
		            {
		                var xAttribute = xObject.Attribute(XName.Get("DimensionName"));
		                if (xAttribute != null)
		                {
		                    xAttribute.Remove();
		                }
		            }
		            else
		            {
		                var xName = XName.Get("DimensionName");
		                xObject.SetAttributeValue(xName, Dimension == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(Dimension, this));
		            }
		        }
		    }
		    /// <summary>
		    /// Null removes the attribute; a non-null value is written only if it was explicitly
		    /// set, so a value that only arrived while notifications were disabled leaves stale
		    /// markup.
		    /// </summary>
		    private void LevelName_EmitSingletonXml()
		    {
		        var xObject = BoundXObject.XObject as XElement;
		        if (xObject != null)
		        {
		            if (LevelName == null)
		            {
		                var xAttribute = xObject.Attribute(XName.Get("LevelName"));
		                if (xAttribute != null)
		                {
		                    xAttribute.Remove();
		                }
		            }
		            else
		            {
		                var xName = XName.Get("LevelName");
		                if (_isLevelNameExplicitlySet)
		                {
		                    xObject.SetAttributeValue(xName, LevelName == null ? string.Empty : LevelName.ToString());
		                }
		            }
		        }
		    }
		    /// <summary>
		    /// Value-type properties have no null state, so the attribute is only ever written,
		    /// never removed, and only after an explicit set.
		    /// </summary>
		    private void HierarchyType_EmitSingletonXml()
		    {
		        var xObject = BoundXObject.XObject as XElement;
		        if (xObject != null)
		        {
		            var xName = XName.Get("HierarchyType");
		            if (_isHierarchyTypeExplicitlySet)
		            {
		                xObject.SetAttributeValue(xName, HierarchyType.ToString());
		            }
		        }
		    }
		    private void EstimatedLevelMembersCount_EmitSingletonXml()
		    {
		        var xObject = BoundXObject.XObject as XElement;
		        if (xObject != null)
		        {
		            var xName = XName.Get("EstimatedLevelMembersCount");
		            if (_isEstimatedLevelMembersCountExplicitlySet)
		            {
		                // Invariant culture keeps the number free of locale group separators, so
		                // 12000 is written as 12000 on every machine.
		                xObject.SetAttributeValue(xName, EstimatedLevelMembersCount.ToString(CultureInfo.InvariantCulture));
		            }
		        }
		    }
		    /// <summary>
		    /// Same null-removes, explicit-set-writes rule as LevelName.
		    /// </summary>
		    private void DefaultMember_EmitSingletonXml()
		    {
		        var xObject = BoundXObject.XObject as XElement;
		        if (xObject != null)
		        {
		            if (DefaultMember == null)
		            {
		                var xAttribute = xObject.Attribute(XName.Get("DefaultMember"));
		                if (xAttribute != null)
		                {
		                    xAttribute.Remove();
		                }
		            }
		            else
		            {
		                var xName = XName.Get("DefaultMember");
		                if (_isDefaultMemberExplicitlySet)
		                {
		                    xObject.SetAttributeValue(xName, DefaultMember == null ? string.Empty : DefaultMember.ToString());
		                }
		            }
		        }
		    }
		    private void DefaultMemberIsAll_EmitSingletonXml()
		    {
		        var xObject = BoundXObject.XObject as XElement;
		        if (xObject != null)
		        {
		            var xName = XName.Get("DefaultMemberIsAll");
		            if (_isDefaultMemberIsAllExplicitlySet)
		            {
		                // bool.ToString gives True or False; lowering it produces true or false,
		                // the form the markup expects.
		                xObject.SetAttributeValue(xName, DefaultMemberIsAll.ToString().ToLowerInvariant());
		            }
		        }
		    }
		    private void NumberOfLevels_EmitSingletonXml()
		    {
		        var xObject = BoundXObject.XObject as XElement;
		        if (xObject != null)
		        {
		            var xName = XName.Get("NumberOfLevels");
		            if (_isNumberOfLevelsExplicitlySet)
		            {
		                // Invariant culture keeps the integer text the same in every locale.
		                xObject.SetAttributeValue(xName, NumberOfLevels.ToString(CultureInfo.InvariantCulture));
		            }
		        }
		    }

		/// <summary>
		/// Gets the XName of the current node for serialization purposes.
		/// </summary>
		public override XName GetXObjectName()
		{
			// When nested under a ConstructedLevelCache through its AssociatedAttributeHierarchy
			// property, the element takes that property's name instead of the default type-based
			// name.
			if (ParentItem is ConstructedLevelCache && BoundXObject.PropertyName == "AssociatedAttributeHierarchy")
			{
				XName attributeName = XName.Get("AssociatedAttributeHierarchy");
				return attributeName;
			}

			return base.GetXObjectName();
		}

		/// <summary>
		/// Called by both basic constructors; it has no body.
		/// </summary>
		private void InitializeAstNode()
		{
		}

		/// <summary>
		/// Performs validation of a specific object.
		/// </summary>
		/// <param name="validationReporter">Detailed information about the current state of the validation.</param>
		public override void Validate(ValidationReporter validationReporter)
		{
			// Adds no checks of its own beyond the base class.
			base.Validate(validationReporter);
		}

	    /// <summary>
	    /// Returns all nodes used by the current node during validation, transformation, and emission.
	    /// </summary>
	    public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
	    {
	        // Returns a fresh list, so callers may change it without touching the base class's
	        // collection.
	        var itemList = new VulcanCollection<IFrameworkItem>();
			itemList.AddRange(base.DefinedAstNodes());
			return itemList;
	    }

		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			// Name binding from this item is limited to its own scope boundary.
			return new List<IScopeBoundary>() { ScopeBoundary };
		}

		public override IFrameworkItem Duplicate()
		{
			// All overloads funnel into Duplicate(parentItem, duplicateMapping); the parameterless
			// one keeps the current parent.
			return Duplicate(ParentItem);
		}

		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return Duplicate(ParentItem, duplicateMapping);
		}

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}

		/// <summary>
		/// Creates a duplicate of this item under the given parent.
		/// </summary>
		/// <returns>The duplicated item.</returns>
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The symbol table fills the mapping with a target for this item, which must exist
			// before DuplicateInto can index it.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}

		/// <summary>
		/// Duplicates the current class into an existing class.
		/// </summary>
		/// <param name="targetItem">The class to duplicate into.</param>
		/// <param name="duplicateMapping">Dictionary mapping the source IFrameworkItems to the IFrameworkItems they are duplicated to.</param>
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);

			// Base properties are copied first; the type check comes after, so a wrong target has
			// already had its base properties changed when the exception is thrown.
			if (targetItem == null || !typeof(AttributeCache).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}

			var localTargetItem = (AttributeCache)targetItem;

			if (Dimension == null)
			{
				localTargetItem.Dimension = null;
			}
			else if (duplicateMapping.ContainsKey(Dimension))
			{
				// A dimension that was duplicated in the same pass is swapped for its copy,
				// keeping references inside the duplicated tree.
				localTargetItem.Dimension = (DimensionCache)duplicateMapping[Dimension];
			}
			else
			{
				// A dimension outside the duplicated set is shared, so the copy references the
				// original dimension.
				localTargetItem.Dimension = Dimension;
			}
			localTargetItem.LevelName = LevelName;
			localTargetItem.HierarchyType = HierarchyType;
			localTargetItem.EstimatedLevelMembersCount = EstimatedLevelMembersCount;
			localTargetItem.DefaultMember = DefaultMember;
			localTargetItem.DefaultMemberIsAll = DefaultMemberIsAll;
			localTargetItem.NumberOfLevels = NumberOfLevels;
		}

		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// An empty shell that keeps the bound property name, so GetXObjectName picks the same
			// element name as the original.
			return new AttributeCache(parentItem) { BoundXObject = { PropertyName = this.BoundXObject.PropertyName } };
		}

		/// <summary>
		/// Constructs a Attribute based on the information about this returned from Analysis Services
		/// </summary>
		/// <param name="row">The schema row containing information about this hierarchy.</param>
		public AttributeCache(DataRow row, DimensionCache dimension) : this((IFrameworkItem)dimension)
		{
			// A null row yields an item with only its parent and Dimension set.
			if (row != null)
			{
				// Each column is converted with ToString, so a DBNull value becomes an empty
				// string rather than null.
				DefaultMember = row["DEFAULT_MEMBER"].ToString();
				NonUniqueName = row["HIERARCHY_NAME"].ToString();
				Caption = row["HIERARCHY_CAPTION"].ToString();
				Name = row["HIERARCHY_UNIQUE_NAME"].ToString();
				// Built as the unique name followed by a bracketed hierarchy name; if
				// Helper.GetHierarchyName returned Year for [Date].[Year], LevelName would be
				// [Date].[Year].[Year].
				LevelName = string.Format(CultureInfo.InvariantCulture, "{0}.[{1}]", Name, Helper.GetHierarchyName(Name));
				NameInCube = Name;
				DisplayFolder = row["HIERARCHY_DISPLAY_FOLDER"].ToString();
				Description = row["DESCRIPTION"].ToString();

				int hierarchyOrigin;
				// An origin value that fails to parse leaves HierarchyType at its default and
				// unmarked for emission.
				if (Int32.TryParse(row["HIERARCHY_ORIGIN"].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out hierarchyOrigin))
				{
					HierarchyType = ToHierarchyOrigin(hierarchyOrigin);
				}

				var allMember = row["ALL_MEMBER"].ToString();
				// Ordinal string comparison: the default is the All member only when both unique
				// names match exactly.
				DefaultMemberIsAll = (allMember == DefaultMember);

				int cardinality;
				// Cardinality is parsed as an int; a failed parse leaves
				// EstimatedLevelMembersCount at zero, which IsLargeHierarchy then treats as small.
				if (Int32.TryParse(row["HIERARCHY_CARDINALITY"].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out cardinality))
				{
					EstimatedLevelMembersCount = cardinality;
				}
			}
			Dimension = dimension;
		}

		/// <summary>
		/// Builds the cache from a live client hierarchy; unlike the row constructor, a null source
		/// throws.
		/// </summary>
		public AttributeCache(Hierarchy hierarchy, DimensionCache dimension) : this((IFrameworkItem)dimension)
		{
			if (hierarchy == null) { throw new ArgumentNullException("hierarchy"); }

			DefaultMember = hierarchy.DefaultMember;
			NonUniqueName = hierarchy.Name;
			Caption = hierarchy.Caption;
			DisplayFolder = hierarchy.DisplayFolder;
			Name = hierarchy.UniqueName;
			NameInCube = Name;
			Dimension = dimension;
			NumberOfLevels = hierarchy.Levels.Count;

			// With more than one level, the hierarchy is treated as having an All level on top; a
			// single-level hierarchy is marked as having none.
			if (hierarchy.Levels.Count > 1)
			{
				DefaultMemberIsAll = true;
				if (hierarchy.Levels != null)
				{
					EstimatedLevelMembersCount = hierarchy.Levels[1].MemberCount;
				}
			}
			else
			{
				DefaultMemberIsAll = false;
			}

			// Whenever levels exist, LevelName and the member estimate come from the last, most
			// detailed level, so that count is the one that remains.
			if (hierarchy.Levels != null && hierarchy.Levels.Count > 0)
			{
				LevelName = hierarchy.Levels[hierarchy.Levels.Count - 1].UniqueName;
				EstimatedLevelMembersCount = hierarchy.Levels[hierarchy.Levels.Count - 1].MemberCount;
			}

			Description = hierarchy.Description;
			HierarchyType = hierarchy.HierarchyOrigin;
		}

		/// <summary>
		/// Parents the item to a cube rather than a dimension and sets only the short name; members
		/// and server metadata are not read.
		/// </summary>
		public AttributeCache(string name, CubeCache cube) : this((IFrameworkItem)cube)
		{
			NonUniqueName = name;
		}

		/// <summary>
		/// Indicates whether the hierarchy contains a large number of members
		/// </summary>
		public override bool IsLargeHierarchy
		{
			get
			{
				// Loaded members take precedence; only when none are loaded does the server
				// estimate decide.
				long cnt = Members.Count;
				if (Members.Count == 0)
				{
					cnt = EstimatedLevelMembersCount;
				}
				// With no members loaded and an estimate of 5000, the result is true exactly when
				// 5000 exceeds the LargeHierarchy setting.
				return cnt > Vivid.Properties.Settings.Default.LargeHierarchy;
			}
		}

		private Hierarchy _cubeHierarchy;
		/// <summary>
		/// Resolves the client hierarchy lazily and caches it; a failed lookup leaves the field
		/// null, so the lookup is retried on the next call.
		/// </summary>
		public Hierarchy GetCubeHierarchy()
		{
			if (_cubeHierarchy == null)
			{
				// The nearest DimensionCache ancestor is used; if there is none, null is returned.
				var dimension = this.FirstParent<DimensionCache>();
				if (dimension != null)
				{
					// Looks up by the hierarchy part of Name within the dimension's client
					// hierarchies; Find gives null when there is no match.
					_cubeHierarchy = dimension.GetCubeDimension().Hierarchies.Find(Helper.GetHierarchyName(Name));
				}
			}
			return _cubeHierarchy;
		}

		/// <summary>
		/// Only read here; setting it is left to callers.
		/// </summary>
		public bool LevelMembersLoaded { get; set; }

		public virtual VulcanCollection<LevelMemberCache> Members
		{
			get { return _members; }
		}

		/// <summary>
		/// Converts the numeric hierarchy origin returned by Analysis Services to its HierarchyOrigin representation.
		/// </summary>
		/// <param name="hierarchyOrigin">The numeric hierarchy origin.</param>
		/// <returns></returns>
		private static HierarchyOrigin ToHierarchyOrigin(int hierarchyOrigin)
		{
			// Only the parent-child and user values are recognized; any other number, including
			// unknown ones, maps to AttributeHierarchy.
			if (hierarchyOrigin == (int)HierarchyOrigin.ParentChildHierarchy)
			{
				return HierarchyOrigin.ParentChildHierarchy;
			}
			if (hierarchyOrigin == (int)HierarchyOrigin.UserHierarchy)
			{
				return HierarchyOrigin.UserHierarchy;
			}
			return HierarchyOrigin.AttributeHierarchy;
		}

		public override void MergeCubes(CubeCache updatedCube)
		{
			base.MergeCubes(updatedCube);

			// Matches the refreshed cube's symbol table entry by this item's Name; no match leaves
			// every local property unchanged.
			AttributeCache newAttribute = updatedCube.SymbolTable[typeof(AttributeCache), Name] as AttributeCache;

			if (newAttribute != null)
			{
				// Only origin and cardinality are refreshed from the updated cube; names, default
				// member and level data keep their current values.
				HierarchyType = newAttribute.HierarchyType;
				EstimatedLevelMembersCount = newAttribute.EstimatedLevelMembersCount;
			}
		}

		public int PopulateMembers(int start, int count)
		{
			// Once members are loaded the call returns 0 without going to the server.
			if (LevelMembersLoaded == false)
			{
				var hierarchy = GetCubeHierarchy();

				// -1 signals that no client hierarchy could be found, as opposed to 0 for already
				// loaded.
				if (hierarchy == null) { return -1; }

				return this.PopulateMembers();
			}

			return 0;
		}

		public virtual int PopulateMembers()
		{
			// Passes this item to LevelCache.PopulateMembers, which supplies the return value.
			return LevelCache.PopulateMembers(this);
		}

		/// <summary>
		/// Populates the full definition of a specific member
		/// </summary>
		/// <param name="memberName">The unique name of the member to populate.</param>
		/// <returns>The populated member, or null if it could not be found.</returns>
		public LevelMemberCache PopulateSpecificMember(string memberName)
		{
			// Restricts the member schema rowset to this cube and one unique name, so at most the
			// rows for that member come back.
			var schemaMembers = GetSchemaSet("MDSCHEMA_MEMBERS", memberName);

			// A failed query or an empty data set gives null.
			if (schemaMembers == null || schemaMembers.Tables.Count < 1)
			{
				return null;
			}

			var table = schemaMembers.Tables[0];
			// Only the first row is used: it is cached and returned immediately, and any further
			// rows are ignored.
			foreach (DataRow row in table.Rows)
			{
				LevelMemberCache member = new LevelMemberCache(this, row);
				// The member is added with no check against existing entries, so two calls for the
				// same name add two entries.
				_members.Add(member);

				return member;
			}

			return null;
		}

		private DataSet GetSchemaSet(string schemaSet, string memberUniqueName)
		{
			try
			{
				// Both restrictions are required; the cube restriction keeps a shared member name
				// from matching in another cube.
				var cubeRestriction = new AdomdRestriction("CUBE_NAME", Cube.Name);
				var memberNameRestriction = new AdomdRestriction("MEMBER_UNIQUE_NAME", memberUniqueName);

				var restrictionCollection = new AdomdRestrictionCollection();

				restrictionCollection.Add(cubeRestriction);
				restrictionCollection.Add(memberNameRestriction);

				// Validate connection is open
				if (Cube.PivotTableManager.PivotTableAdomdConnection.State != ConnectionState.Open)
				{
					// The shared pivot-table connection is opened on demand and left open for
					// later calls.
					Cube.PivotTableManager.PivotTableAdomdConnection.Open();
				}

				return Cube.PivotTableManager.PivotTableAdomdConnection.GetSchemaDataSet(schemaSet, restrictionCollection);
			}
			catch (Exception)
			{
				// Any failure while building restrictions, connecting or querying is turned into
				// null, which PopulateSpecificMember turns into a null member.
				return null;
			}
		}

		public virtual int NumberOfVisibleItems
		{
			get
			{
				// With no current page selected, the count is simply the number of visible items.
				if (string.IsNullOrEmpty(CurrentPageName))
				{
					return VisibleItems.Count;
				}
				
				// With a page selected, the result is 1 in single-item page mode and 0 when
				// multiple page items are enabled.
				return !EnableMultiplePageItems ? 1 : 0;
			}
		}
	}
}
