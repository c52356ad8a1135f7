/*
 * A model item that holds six single-valued settings (target type name, exact-match flag, action,
 * resource path, resource assembly, file path) and keeps them in step with attributes on the XML
 * element it is bound to. Each setter ignores writes to read-only items, counts permitted
 * assignments, and only on a real change marks the property as explicitly set and raises change
 * notifications. The emit methods read those explicit-set flags, so only values that went through
 * a notifying change are written back as attributes. Null strings remove their attribute.
 * CopyFrom, MergeFrom and DuplicateInto all assign through the public setters, so copied values
 * pass through the same read-only, notification and flagging rules. Duplicate depends on the
 * symbol table putting a target item for this instance into the mapping before DuplicateInto fills
 * it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using System.Xml.Linq;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Framework
{
	/// <summary>
	/// The element name returned by GetXObjectName uses this same namespace.
	/// </summary>
	[AstSchemaTypeBinding("", "http://schemas.ixvatro.com/FlowModel.xsd")]
	public class TransformerBimlScript : ProjectBaseItem
	{
		/// <summary>
		/// Backing store for TargetTypeName, read directly by the emit method through the property
		/// getter.
		/// </summary>
		private string _targetTypeName;
		/// <summary>
		/// Becomes true only on the notifying path when the value actually changes, and nothing
		/// shown resets it. A value stored while DisableAllChangedEventInfrastructure is true is
		/// not flagged, so on a fresh item TargetTypeName_EmitSingletonXml will not write it.
		/// </summary>
		private bool _isTargetTypeNameExplicitlySet;
		/// <summary>
		/// Incremented on every permitted assignment, including assignments of the current value
		/// and assignments on the non-notifying path.
		/// </summary>
		private int _countSetTargetTypeName;
		[Browsable(true)]
		[DisplayName("Target Type Name")]
		[AstXNameBinding("TargetTypeName", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string TargetTypeName
		{ 
			get	{ return _targetTypeName; }
			set
			{
				// Writes to a read-only item are dropped silently with no exception, unless the
				// global override is on.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					++_countSetTargetTypeName;

					// Fast path: the value is stored, but no flag is set and no event is raised.
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_targetTypeName = value;
					}
					else
					{ 
						// String == compares contents, so assigning "Dim" twice raises one
						// notification and leaves the flag as the first assignment set it.
						if (!(_targetTypeName == value))
						{
							// Captured before the overwrite so the change event can report both
							// the old and the new value.
							object oldValue = _targetTypeName;
							_targetTypeName = value;
							_isTargetTypeNameExplicitlySet = true;
							VulcanOnPropertyChanged("TargetTypeName", oldValue, _targetTypeName);
							// The second notification goes out only when a notification target is
							// attached. The local change event above always fires on this path.
							if (null != PropertyChangeNotificationTarget) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TargetTypeName"));
						}
					}
				}
			}
		}

		/// <summary>
		/// The same guarded pattern as TargetTypeName. Because the default is false and unchanged
		/// assignments do nothing, assigning false to a fresh item never marks it explicit, so no
		/// RequiresExactTypeMatch attribute is emitted for it.
		/// </summary>
		private bool _requiresExactTypeMatch;
		private bool _isRequiresExactTypeMatchExplicitlySet;
		private int _countSetRequiresExactTypeMatch;
		[Browsable(true)]
		[DisplayName("Requires Exact Type Match")]
		[AstXNameBinding("RequiresExactTypeMatch", PropertyRole.Definition, SchemaType.Attribute, false)]
		public bool RequiresExactTypeMatch
		{ 
			get	{ return _requiresExactTypeMatch; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					++_countSetRequiresExactTypeMatch;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_requiresExactTypeMatch = value;
					}
					else
					{ 
						// Boolean comparison: only a true/false flip reaches the notifying branch.
						if (!(_requiresExactTypeMatch == value))
						{
							object oldValue = _requiresExactTypeMatch;
							_requiresExactTypeMatch = value;
							_isRequiresExactTypeMatchExplicitlySet = true;
							VulcanOnPropertyChanged("RequiresExactTypeMatch", oldValue, _requiresExactTypeMatch);
							if (null != PropertyChangeNotificationTarget) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("RequiresExactTypeMatch"));
						}
					}
				}
			}
		}

		/// <summary>
		/// The same guarded pattern. Assigning the enum's zero value to a fresh item counts as
		/// "unchanged", so it is not flagged and not emitted.
		/// </summary>
		private TransformerBimlScriptAction _transformerBimlScriptAction;
		private bool _isTransformerBimlScriptActionExplicitlySet;
		private int _countSetTransformerBimlScriptAction;
		[Browsable(true)]
		[DisplayName("Transformer Biml Script Action")]
		[AstXNameBinding("TransformerBimlScriptAction", PropertyRole.Definition, SchemaType.Attribute, false)]
		public TransformerBimlScriptAction TransformerBimlScriptAction
		{ 
			get	{ return _transformerBimlScriptAction; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					++_countSetTransformerBimlScriptAction;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_transformerBimlScriptAction = value;
					}
					else
					{ 
						// Enum == compares the underlying values.
						if (!(_transformerBimlScriptAction == value))
						{
							object oldValue = _transformerBimlScriptAction;
							_transformerBimlScriptAction = value;
							_isTransformerBimlScriptActionExplicitlySet = true;
							VulcanOnPropertyChanged("TransformerBimlScriptAction", oldValue, _transformerBimlScriptAction);
							if (null != PropertyChangeNotificationTarget) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TransformerBimlScriptAction"));
						}
					}
				}
			}
		}

		/// <summary>
		/// The same guarded pattern as TargetTypeName. Null is allowed and later causes the
		/// attribute to be removed.
		/// </summary>
		private string _transformerBimlScriptResourcePath;
		private bool _isTransformerBimlScriptResourcePathExplicitlySet;
		private int _countSetTransformerBimlScriptResourcePath;
		[Browsable(true)]
		[DisplayName("Transformer Biml Script Resource Path")]
		[AstXNameBinding("TransformerBimlScriptResourcePath", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string TransformerBimlScriptResourcePath
		{ 
			get	{ return _transformerBimlScriptResourcePath; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					++_countSetTransformerBimlScriptResourcePath;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_transformerBimlScriptResourcePath = value;
					}
					else
					{ 
						if (!(_transformerBimlScriptResourcePath == value))
						{
							object oldValue = _transformerBimlScriptResourcePath;
							_transformerBimlScriptResourcePath = value;
							_isTransformerBimlScriptResourcePathExplicitlySet = true;
							VulcanOnPropertyChanged("TransformerBimlScriptResourcePath", oldValue, _transformerBimlScriptResourcePath);
							if (null != PropertyChangeNotificationTarget) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TransformerBimlScriptResourcePath"));
						}
					}
				}
			}
		}

		/// <summary>
		/// The same guarded pattern as TargetTypeName. Null is allowed and later causes the
		/// attribute to be removed.
		/// </summary>
		private string _transformerBimlScriptResourceAssembly;
		private bool _isTransformerBimlScriptResourceAssemblyExplicitlySet;
		private int _countSetTransformerBimlScriptResourceAssembly;
		[Browsable(true)]
		[DisplayName("Transformer Biml Script Resource Assembly")]
		[AstXNameBinding("TransformerBimlScriptResourceAssembly", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string TransformerBimlScriptResourceAssembly
		{ 
			get	{ return _transformerBimlScriptResourceAssembly; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					++_countSetTransformerBimlScriptResourceAssembly;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_transformerBimlScriptResourceAssembly = value;
					}
					else
					{ 
						if (!(_transformerBimlScriptResourceAssembly == value))
						{
							object oldValue = _transformerBimlScriptResourceAssembly;
							_transformerBimlScriptResourceAssembly = value;
							_isTransformerBimlScriptResourceAssemblyExplicitlySet = true;
							VulcanOnPropertyChanged("TransformerBimlScriptResourceAssembly", oldValue, _transformerBimlScriptResourceAssembly);
							if (null != PropertyChangeNotificationTarget) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TransformerBimlScriptResourceAssembly"));
						}
					}
				}
			}
		}

		/// <summary>
		/// The same guarded pattern as TargetTypeName. Null is allowed and later causes the
		/// attribute to be removed.
		/// </summary>
		private string _transformerBimlScriptFilePath;
		private bool _isTransformerBimlScriptFilePathExplicitlySet;
		private int _countSetTransformerBimlScriptFilePath;
		[Browsable(true)]
		[DisplayName("Transformer Biml Script File Path")]
		[AstXNameBinding("TransformerBimlScriptFilePath", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string TransformerBimlScriptFilePath
		{ 
			get	{ return _transformerBimlScriptFilePath; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					++_countSetTransformerBimlScriptFilePath;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_transformerBimlScriptFilePath = value;
					}
					else
					{ 
						if (!(_transformerBimlScriptFilePath == value))
						{
							object oldValue = _transformerBimlScriptFilePath;
							_transformerBimlScriptFilePath = value;
							_isTransformerBimlScriptFilePathExplicitlySet = true;
							VulcanOnPropertyChanged("TransformerBimlScriptFilePath", oldValue, _transformerBimlScriptFilePath);
							if (null != PropertyChangeNotificationTarget) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TransformerBimlScriptFilePath"));
						}
					}
				}
			}
		}

		/// <summary>
		/// Base state is copied first, then the six values are copied through the setters. Each
		/// differing value therefore raises notifications and becomes explicitly set. If the source
		/// is not a TransformerBimlScript, only the base part is copied.
		/// </summary>
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			base.CopyFrom(frameworkItem, unboundReferences);
			
			TransformerBimlScript typedItem = frameworkItem as TransformerBimlScript;
			if (null != typedItem)
			{
				TargetTypeName = typedItem.TargetTypeName;
				RequiresExactTypeMatch = typedItem.RequiresExactTypeMatch;
				TransformerBimlScriptAction = typedItem.TransformerBimlScriptAction;
				TransformerBimlScriptResourcePath = typedItem.TransformerBimlScriptResourcePath;
				TransformerBimlScriptResourceAssembly = typedItem.TransformerBimlScriptResourceAssembly;
				TransformerBimlScriptFilePath = typedItem.TransformerBimlScriptFilePath;
			}
		}

		/// <summary>
		/// For each property, the matching attribute on this item's bound element (if there is one)
		/// is re-annotated to point at this item. Then the source's value is assigned through the
		/// setter. With no bound XElement, only the values are merged.
		/// </summary>
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

			TransformerBimlScript typedItem = frameworkItem as TransformerBimlScript;
			if (null != typedItem)
			{
				// Looked up once and reused for all six attributes.
				XElement containingXElement = BoundXObject.XObject as XElement;

				XName attrName = XName.Get("TargetTypeName", "");
				if (containingXElement != null)
				{
					XAttribute attr = containingXElement.Attribute(attrName);
					if (attr != null)
					{
						// Old item annotations are removed first, so the attribute maps back to
						// exactly one item: this one.
						attr.RemoveAnnotations<IFrameworkItem>();
						attr.AddAnnotation(this);
					}
				}
				
				TargetTypeName = typedItem.TargetTypeName;
				attrName = XName.Get("RequiresExactTypeMatch", "");
				if (containingXElement != null)
				{
					XAttribute attr = containingXElement.Attribute(attrName);
					if (attr != null)
					{
						attr.RemoveAnnotations<IFrameworkItem>();
						attr.AddAnnotation(this);
					}
				}
				
				RequiresExactTypeMatch = typedItem.RequiresExactTypeMatch;
				attrName = XName.Get("TransformerBimlScriptAction", "");
				if (containingXElement != null)
				{
					XAttribute attr = containingXElement.Attribute(attrName);
					if (attr != null)
					{
						attr.RemoveAnnotations<IFrameworkItem>();
						attr.AddAnnotation(this);
					}
				}
				
				TransformerBimlScriptAction = typedItem.TransformerBimlScriptAction;
				attrName = XName.Get("TransformerBimlScriptResourcePath", "");
				if (containingXElement != null)
				{
					XAttribute attr = containingXElement.Attribute(attrName);
					if (attr != null)
					{
						attr.RemoveAnnotations<IFrameworkItem>();
						attr.AddAnnotation(this);
					}
				}
				
				TransformerBimlScriptResourcePath = typedItem.TransformerBimlScriptResourcePath;
				attrName = XName.Get("TransformerBimlScriptResourceAssembly", "");
				if (containingXElement != null)
				{
					XAttribute attr = containingXElement.Attribute(attrName);
					if (attr != null)
					{
						attr.RemoveAnnotations<IFrameworkItem>();
						attr.AddAnnotation(this);
					}
				}
				
				TransformerBimlScriptResourceAssembly = typedItem.TransformerBimlScriptResourceAssembly;
				attrName = XName.Get("TransformerBimlScriptFilePath", "");
				if (containingXElement != null)
				{
					XAttribute attr = containingXElement.Attribute(attrName);
					if (attr != null)
					{
						attr.RemoveAnnotations<IFrameworkItem>();
						attr.AddAnnotation(this);
					}
				}
				
				TransformerBimlScriptFilePath = typedItem.TransformerBimlScriptFilePath;
			}
		}

		/// <summary>
		/// The base runs first. The independent checks then regenerate only the attribute named by
		/// the action. Property names not listed here leave this level unchanged.
		/// </summary>
		public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
		{
			base.EmitXmlForAction(action, bimlFileManager);

			if (action.PropertyName == "TargetTypeName")
			{
				TargetTypeName_EmitSingletonXml();
			}
			if (action.PropertyName == "RequiresExactTypeMatch")
			{
				RequiresExactTypeMatch_EmitSingletonXml();
			}
			if (action.PropertyName == "TransformerBimlScriptAction")
			{
				TransformerBimlScriptAction_EmitSingletonXml();
			}
			if (action.PropertyName == "TransformerBimlScriptResourcePath")
			{
				TransformerBimlScriptResourcePath_EmitSingletonXml();
			}
			if (action.PropertyName == "TransformerBimlScriptResourceAssembly")
			{
				TransformerBimlScriptResourceAssembly_EmitSingletonXml();
			}
			if (action.PropertyName == "TransformerBimlScriptFilePath")
			{
				TransformerBimlScriptFilePath_EmitSingletonXml();
			}
		}

		/// <summary>
		/// The index is only passed on to the base, because every property handled here is
		/// single-valued.
		/// </summary>
		public override void EmitXmlForProperty(string propertyName, int index)
		{
			base.EmitXmlForProperty(propertyName, index);

			if (propertyName == "TargetTypeName")
			{
				TargetTypeName_EmitSingletonXml();
			}
			if (propertyName == "RequiresExactTypeMatch")
			{
				RequiresExactTypeMatch_EmitSingletonXml();
			}
			if (propertyName == "TransformerBimlScriptAction")
			{
				TransformerBimlScriptAction_EmitSingletonXml();
			}
			if (propertyName == "TransformerBimlScriptResourcePath")
			{
				TransformerBimlScriptResourcePath_EmitSingletonXml();
			}
			if (propertyName == "TransformerBimlScriptResourceAssembly")
			{
				TransformerBimlScriptResourceAssembly_EmitSingletonXml();
			}
			if (propertyName == "TransformerBimlScriptFilePath")
			{
				TransformerBimlScriptFilePath_EmitSingletonXml();
			}
		}

		/// <summary>
		/// Rewrites all six attributes after the base. SetAttributeValue appends attributes that
		/// don't exist yet, so new attributes appear in this call order.
		/// </summary>
		public override void EmitAllXml(BimlFileManager bimlFileManager)
		{
			base.EmitAllXml(bimlFileManager);

			TargetTypeName_EmitSingletonXml();
			RequiresExactTypeMatch_EmitSingletonXml();
			TransformerBimlScriptAction_EmitSingletonXml();
			TransformerBimlScriptResourcePath_EmitSingletonXml();
			TransformerBimlScriptResourceAssembly_EmitSingletonXml();
			TransformerBimlScriptFilePath_EmitSingletonXml();
		}

		/// <summary>
		/// A null value removes any existing attribute. A non-null value is written only if the
		/// property was explicitly set, otherwise the existing attribute is left untouched.
		/// Example: setting "Dim" on a new item sets the flag, and this then writes
		/// TargetTypeName="Dim".
		/// </summary>
		private void TargetTypeName_EmitSingletonXml()
		{
			XElement containingElement = BoundXObject.XObject as XElement;
			// Nothing is emitted when the item is not bound to an element.
			if (containingElement != null)
			{
				if (TargetTypeName == null)
				{
					XAttribute attr = containingElement.Attribute(XName.Get("TargetTypeName", ""));
					if (attr != null)
					{
						attr.Remove();
					}
				}
				else
				{
					XName attrName = XName.Get("TargetTypeName", "");
					if (_isTargetTypeNameExplicitlySet)
					{
						containingElement.SetAttributeValue(attrName, (TargetTypeName == null ? string.Empty : TargetTypeName.ToString()));
					}
				}
			}
		}
		/// <summary>
		/// There is no removal branch because a bool is never null. ToString gives "True"/"False",
		/// lowered to "true"/"false", the XML Schema boolean spellings.
		/// </summary>
		private void RequiresExactTypeMatch_EmitSingletonXml()
		{
			XElement containingElement = BoundXObject.XObject as XElement;
			if (containingElement != null)
			{
				XName attrName = XName.Get("RequiresExactTypeMatch", "");
				if (_isRequiresExactTypeMatchExplicitlySet)
				{
					containingElement.SetAttributeValue(attrName, RequiresExactTypeMatch.ToString().ToLowerInvariant());
				}
			}
		}
		/// <summary>
		/// An enum's ToString writes the member name, or the number when the value matches no
		/// defined member.
		/// </summary>
		private void TransformerBimlScriptAction_EmitSingletonXml()
		{
			XElement containingElement = BoundXObject.XObject as XElement;
			if (containingElement != null)
			{
				XName attrName = XName.Get("TransformerBimlScriptAction", "");
				if (_isTransformerBimlScriptActionExplicitlySet)
				{
					containingElement.SetAttributeValue(attrName, TransformerBimlScriptAction.ToString());
				}
			}
		}
		/// <summary>
		/// The same remove-on-null, write-if-flagged rule as TargetTypeName_EmitSingletonXml.
		/// </summary>
		private void TransformerBimlScriptResourcePath_EmitSingletonXml()
		{
			XElement containingElement = BoundXObject.XObject as XElement;
			if (containingElement != null)
			{
				if (TransformerBimlScriptResourcePath == null)
				{
					XAttribute attr = containingElement.Attribute(XName.Get("TransformerBimlScriptResourcePath", ""));
					if (attr != null)
					{
						attr.Remove();
					}
				}
				else
				{
					XName attrName = XName.Get("TransformerBimlScriptResourcePath", "");
					if (_isTransformerBimlScriptResourcePathExplicitlySet)
					{
						containingElement.SetAttributeValue(attrName, (TransformerBimlScriptResourcePath == null ? string.Empty : TransformerBimlScriptResourcePath.ToString()));
					}
				}
			}
		}
		/// <summary>
		/// The same remove-on-null, write-if-flagged rule as TargetTypeName_EmitSingletonXml.
		/// </summary>
		private void TransformerBimlScriptResourceAssembly_EmitSingletonXml()
		{
			XElement containingElement = BoundXObject.XObject as XElement;
			if (containingElement != null)
			{
				if (TransformerBimlScriptResourceAssembly == null)
				{
					XAttribute attr = containingElement.Attribute(XName.Get("TransformerBimlScriptResourceAssembly", ""));
					if (attr != null)
					{
						attr.Remove();
					}
				}
				else
				{
					XName attrName = XName.Get("TransformerBimlScriptResourceAssembly", "");
					if (_isTransformerBimlScriptResourceAssemblyExplicitlySet)
					{
						containingElement.SetAttributeValue(attrName, (TransformerBimlScriptResourceAssembly == null ? string.Empty : TransformerBimlScriptResourceAssembly.ToString()));
					}
				}
			}
		}
		/// <summary>
		/// The same remove-on-null, write-if-flagged rule as TargetTypeName_EmitSingletonXml.
		/// </summary>
		private void TransformerBimlScriptFilePath_EmitSingletonXml()
		{
			XElement containingElement = BoundXObject.XObject as XElement;
			if (containingElement != null)
			{
				if (TransformerBimlScriptFilePath == null)
				{
					XAttribute attr = containingElement.Attribute(XName.Get("TransformerBimlScriptFilePath", ""));
					if (attr != null)
					{
						attr.Remove();
					}
				}
				else
				{
					XName attrName = XName.Get("TransformerBimlScriptFilePath", "");
					if (_isTransformerBimlScriptFilePathExplicitlySet)
					{
						containingElement.SetAttributeValue(attrName, (TransformerBimlScriptFilePath == null ? string.Empty : TransformerBimlScriptFilePath.ToString()));
					}
				}
			}
		}

		private void InitializeAstNode()
		{
		}

		/// <summary>
		/// Adds no checks of its own, so validation results come from the base alone.
		/// </summary>
		public override void Validate(ValidationReporter validationReporter)
		{
			base.Validate(validationReporter);
		}

		/// <summary>
		/// Returns a new collection on each call that holds only the base's definitions. This type
		/// defines no nodes of its own.
		/// </summary>
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			VulcanCollection<IFrameworkItem> definitions = new VulcanCollection<IFrameworkItem>();
			definitions.AddRange(base.DefinedAstNodes());
			return definitions;
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the fixed element name is used either under
		/// FrameworkSettings in the TransformerBimlScripts property, or whenever no property name
		/// is bound. In every other case the base picks the name.
		/// </summary>
		public override XName GetXObjectName()
		{
			if ((ParentItem is FrameworkSettings && BoundXObject.PropertyName == "TransformerBimlScripts") || BoundXObject.PropertyName == null)
			{
				XName name = XName.Get("TransformerBimlScript", "http://schemas.ixvatro.com/FlowModel.xsd");
				return name;
			}

			return base.GetXObjectName();
		}

		/// <summary>
		/// Only this item's own ScopeBoundary is returned. Boundaries from the base are not added.
		/// </summary>
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			return new List<IScopeBoundary>
				{
					ScopeBoundary
				};
		}

		/// <summary>
		/// All overloads funnel into the four-argument Duplicate. The defaults are the current
		/// parent and a new mapping.
		/// </summary>
		public override IFrameworkItem Duplicate()
		{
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
		/// The symbol table must place an entry for this instance in duplicateMapping. Without it,
		/// the dictionary indexer throws KeyNotFoundException. The same dictionary is passed along,
		/// so one mapping collects every source-to-copy pair.
		/// </summary>
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{

			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}

		/// <summary>
		/// The base copy runs before the type check. A null target or a target of an unrelated type
		/// throws ArgumentException. Subclasses pass the IsAssignableFrom test.
		/// </summary>
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);

			if (targetItem == null || !typeof(TransformerBimlScript).IsAssignableFrom(targetItem.GetType()))
			{
				throw new System.ArgumentException("Provided target node is not of the correct type.");
			}

			var typedItem = (TransformerBimlScript)targetItem;
			// Assigned through the target's setters, so the target's read-only guard and change
			// rules apply. Values equal to the target's current ones, such as false on a fresh
			// husk, are not marked explicit there.
			typedItem.TargetTypeName = TargetTypeName;
			typedItem.RequiresExactTypeMatch = RequiresExactTypeMatch;
			typedItem.TransformerBimlScriptAction = TransformerBimlScriptAction;
			typedItem.TransformerBimlScriptResourcePath = TransformerBimlScriptResourcePath;
			typedItem.TransformerBimlScriptResourceAssembly = TransformerBimlScriptResourceAssembly;
			typedItem.TransformerBimlScriptFilePath = TransformerBimlScriptFilePath;
		}

		/// <summary>
		/// Creates an empty item under the given parent. It copies only the bound property name, so
		/// GetXObjectName resolves the same element name. No property values are copied.
		/// </summary>
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			TransformerBimlScript item = new TransformerBimlScript(parentItem)
				{
					BoundXObject = {PropertyName = BoundXObject.PropertyName}
				};

			return item;
		}
		/// <summary>
		/// The base constructor attaches the parent before local initialization runs.
		/// </summary>
		public TransformerBimlScript(IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}

		/// <summary>
		/// Prefers the resource path, then the file path, then the base text. Example: with a null
		/// resource path and a file path of "x.biml", the result is "x.biml".
		/// </summary>
		public override string ToString()
		{
			return TransformerBimlScriptResourcePath ?? (TransformerBimlScriptFilePath ?? base.ToString());
		}


	}
}
