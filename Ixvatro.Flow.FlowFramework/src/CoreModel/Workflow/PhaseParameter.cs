/*
 * Holds a workflow phase parameter as two strings, a type name and a value, and keeps them in step
 * with the bound XML element. Both setters follow the same path: check whether the node may be
 * written, count the assignment, store the value, and on a real change mark it as explicitly set
 * and raise change notifications. The emit methods write explicitly set values back to the
 * element, TypeName as an attribute and Value as the element's text. Copy, merge and duplicate all
 * assign through the setters, so the same read-only and notification rules apply to them.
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
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow
{
    [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/FlowModel.xsd")]
    public class PhaseParameter : NamedCoreFrameworkItem
    {
		private string _typeName;
		/// <summary>
		/// Becomes true only when TypeName really changes while notifications are enabled.
		/// TypeName_EmitSingletonXml writes the attribute only when this is true.
		/// </summary>
		private bool _isTypeNameExplicitlySet = false;
		/// <summary>
		/// Counts every assignment that passes the read-only check, including ones that leave the
		/// value unchanged.
		/// </summary>
		private int _countSetTypeName = 0;
		[AstXNameBinding("TypeName", PropertyRole.Definition, SchemaType.Attribute, false)]
		[DisplayName("Type Name")]
		[Browsable(true)]
		  public string TypeName{	  		
			get	  			
			{   
			    return this._typeName;	
			}
			set
			{	
				// If the node is read-only and there is no global override, the assignment is
				// silently dropped.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)
				{
                  	      	  	this._countSetTypeName++;	  	  	  
					// With the change infrastructure disabled, the value is stored without
					// comparison, the explicit flag is left alone and no events fire.
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
		                        _typeName = value;
					}
                    			else if (this._typeName != value)
					{
						// The old value is captured before it is overwritten so the change event
						// can carry both values.
						string oldValue = this._typeName;
                        			_typeName = value;
                        			this._isTypeNameExplicitlySet = true;
		                        base.VulcanOnPropertyChanged("TypeName", oldValue, this._typeName);
		                        // This extra singleton notification goes out only when a target is
		                        // attached.
		                        if (this.PropertyChangeNotificationTarget != null)
		                        {
		                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TypeName"));
		                        }
					}
				}	
			}
		}
		private string _value;
		private bool _isValueExplicitlySet = false;
		private int _countSetValue = 0;
		/// <summary>
		/// The binding maps Value to the element's own content rather than to an attribute.
		/// </summary>
		[Browsable(true)]
		[DisplayName("Value")]
		[Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("__self", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Definition, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Self, false)]
		  public string Value{	  		
			get	  			
			{   
			    return this._value;	
			}
			set
			{	
				// Follows the same gating, counting and notification rules as the TypeName setter.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)
				{
                  	      	  	this._countSetValue++;	  	  	  
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
		                        _value = value;
					}
                    			else if (this._value != value)
					{
						string oldValue = this._value;
                        			_value = value;
                        			this._isValueExplicitlySet = true;
		                        base.VulcanOnPropertyChanged("Value", oldValue, this._value);
		                        if (this.PropertyChangeNotificationTarget != null)
		                        {
		                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
		                        }
					}
				}	
			}
		}

        /// <summary>
        /// Runs the base copy first. The two strings are copied only when the source is a
        /// PhaseParameter, and through the setters, so copying over a null TypeName sets the
        /// explicit flag and a later emit removes the attribute.
        /// </summary>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);
            if (frameworkItem is PhaseParameter)
            {
                PhaseParameter sourceAsPhaseParameter = frameworkItem as 	  PhaseParameter;
                TypeName = sourceAsPhaseParameter.TypeName;
                Value = sourceAsPhaseParameter.Value;
            }
        }

        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            if (frameworkItem is PhaseParameter)
            {
                PhaseParameter sourceAsPhaseParameter = frameworkItem as 	  PhaseParameter;
                // The element is null when the bound object is not an element, and then the
                // re-annotation step is skipped.
                XElement element = (BoundXObject.XObject as XElement);
                XName nameTypeName = XName.Get("TypeName");
                if (element != null)
                {
                    XAttribute existingAttributeTypeName = element.Attribute(nameTypeName);
                    if (existingAttributeTypeName != null)
                    {
                        // Clears every IFrameworkItem annotation before adding this item, so the
                        // existing attribute ends up pointing at exactly one owner, the merge
                        // target.
                        existingAttributeTypeName.RemoveAnnotations<IFrameworkItem>();
                        existingAttributeTypeName.AddAnnotation(this);
                    }
                 }
                 TypeName = sourceAsPhaseParameter.TypeName;
                 Value = sourceAsPhaseParameter.Value;
             }
        }

        /// <summary>
        /// The base emits first. After that only the named property is rewritten, and any other
        /// property name does nothing here.
        /// </summary>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            base.EmitXmlForAction(action, bimlFileManager);
            if (action.PropertyName == "TypeName")
            	TypeName_EmitSingletonXml();
            if (action.PropertyName == "Value")
            	Value_EmitSingletonXml();
        }

        /// <summary>
        /// The index is not used for these single-valued properties.
        /// </summary>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            if (propertyName == "TypeName")
            	TypeName_EmitSingletonXml();
            if (propertyName == "Value")
            	Value_EmitSingletonXml();
        }

        /// <summary>
        /// Rewrites both properties after the base has emitted.
        /// </summary>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);
            TypeName_EmitSingletonXml();
            Value_EmitSingletonXml();
        }

		/// <summary>
		/// A null TypeName removes the attribute. A non-null one is written only if it was
		/// explicitly set, so a value stored while notifications were off leaves the markup
		/// unchanged.
		/// </summary>
		private void TypeName_EmitSingletonXml()
		{
			XElement element = (BoundXObject.XObject as XElement);
			if (element != null)
			{
				if (this.TypeName == null)
				{
					XAttribute existing = element.Attribute(XName.Get("TypeName"));
					if(existing != null)
					{
						existing.Remove();
					}
				}
				else
				{
  					XName name = XName.Get("TypeName");
					if (this._isTypeNameExplicitlySet)
					{
          					element.SetAttributeValue(name, (this.TypeName == null) ? String.Empty : this.TypeName.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Unlike TypeName, a null Value does not remove anything. Setting XElement.Value to empty
		/// replaces all of the element's child nodes with empty text.
		/// </summary>
		private void Value_EmitSingletonXml()
		{
			XElement element = (BoundXObject.XObject as XElement);
			if (element != null)
			{
				if (this.Value == null)
				{
					element.Value = String.Empty;
				}
				else
				{
					// SetValue also replaces all existing child content of the element with this
					// text.
					if (this._isValueExplicitlySet)
					{
          					element.SetValue((this.Value == null) ? String.Empty : this.Value.ToString());
					}
				}
			}
		}
		/// <summary>
		/// Called by the constructor. It has an empty body, so construction does only what the base
		/// constructor does.
		/// </summary>
		private void InitializeAstNode()	
		{
		}
        /// <summary>
        /// Adds no checks beyond those of the base class.
        /// </summary>
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }

        /// <summary>
        /// Returns a new collection holding only the base's nodes, because both properties here are
        /// plain strings with no child nodes.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> nodes = new VulcanCollection<IFrameworkItem>();
            nodes.AddRange(base.DefinedAstNodes());
            return nodes;
        }  

		public override XName GetXObjectName()
		{	
		    return base.GetXObjectName();
		}
        
        
        /// <summary>
        /// Returns a one-element list holding this item's ScopeBoundary.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>() { ScopeBoundary };
        }
        
        /// <summary>
        /// Keeps the current parent and uses a fresh mapping.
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
        
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // This call must leave an entry for this item in the mapping; otherwise the indexer
            // throws KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        
        /// <summary>
        /// Accepts subclasses of PhaseParameter. A null target or one of another type throws
        /// ArgumentException after the base duplication has already run.
        /// </summary>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            if (targetItem == null || !typeof(PhaseParameter).IsAssignableFrom(targetItem.GetType()))
                throw new ArgumentException("Provided target node is not of the correct type.");
            PhaseParameter typedTargetItem = (PhaseParameter)targetItem;
            // Assigns through the target's setters, so a read-only target without the override
            // keeps its old values.
            typedTargetItem.TypeName = TypeName;
            typedTargetItem.Value = Value;
        }
        
       	/// <summary>
       	/// Creates an empty duplicate of the current item, with the provided parent.
       	/// </summary>
       	public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
       	{
       	    // Copies only the bound object's PropertyName, so TypeName and Value stay null until
       	    // DuplicateInto fills them.
       	    return new PhaseParameter(parentItem) { BoundXObject = { PropertyName = BoundXObject.PropertyName } };
		}

		public PhaseParameter(IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}
    }
}
