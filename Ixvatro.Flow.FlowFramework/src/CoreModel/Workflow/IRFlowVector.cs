/*
 * Models a directed link from one phase to another inside a workflow model. The two phase
 * properties are the only state. Their setters keep each phase's back-reference records in step
 * and raise change notices. The emission methods mirror the current values into name attributes on
 * the bound XML element. Copy, merge and duplicate all write through those setters, so reference
 * tracking and notices follow every change, while duplication first has the symbol table build the
 * source-to-copy map and then remaps each phase to its copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Model;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Utility.Collections;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow
{
	[AstSchemaTypeBinding("", "http://schemas.ixvatro.com/FlowModel.xsd")]
	public class IRFlowVector : ProjectBaseItem
	{
		#region Properties

        /// <summary>
        /// The phase is stored in XML as a "SourcePhaseName" attribute holding a name, not as a
        /// nested element; SourcePhase_EmitSingletonXml writes that same attribute.
        /// </summary>
        [AstXNameBinding("SourcePhaseName", PropertyRole.Reference, SchemaType.Attribute, false)]
		[DisplayName("Source Phase")]
        [System.ComponentModel.Browsable(false)]
		public Phase SourcePhase
		{
			get
			{
				return _sourcePhase;
			}
			set
			{
				// On a read-only node the write is dropped silently unless the global override
				// flag is set.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					// With the change infrastructure turned off the field is set raw, with no
					// Reference or Unreference calls and no notices, so the phases' reference
					// records are not updated.
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_sourcePhase = value;
					}
					else
					{
						// Assigning the instance already held is a no-op, so no repeated reference
						// or notice is produced.
						if (!object.ReferenceEquals(_sourcePhase, value))
						{
							// The old phase is released before the field changes and the new one
							// is registered after, so each phase records this item only while it
							// is the actual target; a null on either side skips that call.
							if (!object.ReferenceEquals(_sourcePhase, null))
							{
								_sourcePhase.Unreference(this, "SourcePhase");
							}

							var oldValue = _sourcePhase;
							_sourcePhase = value;

							if (!object.ReferenceEquals(_sourcePhase, null))
							{
								_sourcePhase.Reference(this, "SourcePhase");
							}

							// Listeners receive both old and new values, and the notification
							// target, if present, then gets a plain property-name notice.
							VulcanOnPropertyChanged("SourcePhase", oldValue, _sourcePhase);

							if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("SourcePhase"));
						}
					}
				}
			}
		}

        [AstXNameBinding("SinkPhaseName", PropertyRole.Reference, SchemaType.Attribute, false)]
		[DisplayName("Sink Phase")]
        [System.ComponentModel.Browsable(false)]
		public Phase SinkPhase
		{
			get
			{
				return _sinkPhase;
			}
			set
			{
				// Same guard and sequence as SourcePhase, under the "SinkPhase" property name.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_sinkPhase = value;
					}
					else
					{
						if (!object.ReferenceEquals(_sinkPhase, value))
						{
							if (!object.ReferenceEquals(_sinkPhase, null))
							{
								_sinkPhase.Unreference(this, "SinkPhase");
							}

							var oldValue = _sinkPhase;
							_sinkPhase = value;

							if (!object.ReferenceEquals(_sinkPhase, null))
							{
								_sinkPhase.Reference(this, "SinkPhase");
							}

							VulcanOnPropertyChanged("SinkPhase", oldValue, _sinkPhase);

							if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("SinkPhase"));
						}
					}
				}
			}
		}
		#endregion Properties

		#region Cloning

		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			// The base state is copied first, and a source that is not an IRFlowVector gets only
			// that base copy; the phases go through the setters, so the same phase instances end
			// up shared and referenced by both items.
			base.CopyFrom(frameworkItem, unboundReferences);
			var item = frameworkItem as IRFlowVector;
			if (item != null)
			{
				SourcePhase = item.SourcePhase;
				SinkPhase = item.SinkPhase;
			}
		}

		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// The unbound bindings recorded for the incoming item are read before the base merge
			// runs.
			var setOfBindingItems = unboundReferences[frameworkItem];

			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			var item = frameworkItem as IRFlowVector;
			if (item != null)
			{
				// A null incoming phase clears the local one only when no unbound binding names
				// "SourcePhase"; if one does, the current value is kept, since the name may still
				// be waiting to resolve. A non-null value always overwrites.
				if (item.SourcePhase == null)
				{
					if (!setOfBindingItems.Any(bindingItem => bindingItem.BoundProperty.Name == "SourcePhase"))
					{
						SourcePhase = null;
					}
				}
				else
				{
					SourcePhase = item.SourcePhase;
				}

				// Same rule as SourcePhase, checked against bindings named "SinkPhase".
				if (item.SinkPhase == null)
				{
					if (!setOfBindingItems.Any(bindingItem => bindingItem.BoundProperty.Name == "SinkPhase"))
					{
						SinkPhase = null;
					}
				}
				else
				{
					SinkPhase = item.SinkPhase;
				}
			}
		}

		#endregion

		#region XML Emission

		/// <summary>
		/// Only the two phase property names trigger local emission; every other property is left
		/// to the base.
		/// </summary>
		public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
		{
			base.EmitXmlForAction(action, bimlFileManager);
            if (action.PropertyName == "SourcePhase") SourcePhase_EmitSingletonXml();
            if (action.PropertyName == "SinkPhase") SinkPhase_EmitSingletonXml();
		}

		public override void EmitXmlForProperty(string propertyName, int index)
		{
			base.EmitXmlForProperty(propertyName, index);
            if (propertyName == "SourcePhase") SourcePhase_EmitSingletonXml();
            if (propertyName == "SinkPhase") SinkPhase_EmitSingletonXml();
		}

		/// <summary>
		/// Both attributes are rewritten after the base has emitted its own part.
		/// </summary>
		public override void EmitAllXml(BimlFileManager bimlFileManager)
		{
			base.EmitAllXml(bimlFileManager);

			SourcePhase_EmitSingletonXml();
			SinkPhase_EmitSingletonXml();
		}

        private void SourcePhase_EmitSingletonXml()
        {
            // Nothing is written unless the bound XObject is an XElement.
            var xElement = BoundXObject.XObject as XElement;

            if (xElement != null)
            {
                // A null phase removes the attribute instead of writing an empty value; otherwise
                // the name is written in its least qualified form relative to this item.
                if (SourcePhase == null)
                {
                    var xAttribute = xElement.Attribute(XName.Get("SourcePhaseName"));
                    if (xAttribute != null)
                    {
                        xAttribute.Remove();
                    }
                }
                else
                {
                    xElement.SetAttributeValue(XName.Get("SourcePhaseName"), SourcePhase == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(SourcePhase, this));
                }
            }
        }

        private void SinkPhase_EmitSingletonXml()
        {
            var xElement = BoundXObject.XObject as XElement;

            if (xElement != null)
            {
                if (SinkPhase == null)
                {
                    var xAttribute = xElement.Attribute(XName.Get("SinkPhaseName"));
                    if (xAttribute != null)
                    {
                        xAttribute.Remove();
                    }
                }
                else
                {
                    xElement.SetAttributeValue(XName.Get("SinkPhaseName"), SinkPhase == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(SinkPhase, this));
                }
            }
        }
		#endregion

		#region Initialization

		public IRFlowVector(IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}

		private void InitializeAstNode()
		{
		}
		#endregion

		#region Member Variables
		/// <summary>
		/// Written through the setters everywhere except the raw path, which keeps the phases'
		/// reference records matching these fields.
		/// </summary>
		private Phase _sourcePhase;
		private Phase _sinkPhase;

		#endregion
		#region Validatable

		public override void Validate(ValidationReporter validationReporter)
		{
			base.Validate(validationReporter);
		}
		#endregion

		#region Model Walking

		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			VulcanCollection<IFrameworkItem> retVal = new VulcanCollection<IFrameworkItem>();
			retVal.AddRange(base.DefinedAstNodes());
			return retVal;
		}

		public override XName GetXObjectName()
		{
			// The "IRFlowVector" element name in the model's schema namespace applies only when
			// the item sits in a PhaseWorkflow's IRFlowVectors collection; elsewhere the base
			// decides.
			if (ParentItem is PhaseWorkflow && BoundXObject.PropertyName == "IRFlowVectors")
			{
				XName retVal = XName.Get("IRFlowVector", "http://schemas.ixvatro.com/FlowModel.xsd");
				return retVal;
			}
			return base.GetXObjectName();
		}

		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() { return new List<IScopeBoundary>() { ScopeBoundary }; }
		#endregion

		#region Duplication

		/// <summary>
		/// The overloads all funnel into the four-argument form, defaulting to the current parent
		/// and a fresh mapping.
		/// </summary>
		public override IFrameworkItem Duplicate() { return Duplicate(ParentItem); }
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) { return Duplicate(ParentItem, duplicateMapping); }
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem) { return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>()); }
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			//The SymbolTable handles building the map from source item to duplicated item.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			// The symbol table call must come first, since it puts this item's copy into the
			// mapping that this indexer reads, along with any copied phases the fix-ups look up.
			DuplicateInto(duplicateMapping[this], duplicateMapping);

			return duplicateMapping[this];
		}

		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);

			// A null target or one of another type throws ArgumentException.
			if (targetItem == null || !typeof(IRFlowVector).IsAssignableFrom(targetItem.GetType())) throw new ArgumentException("Provided target node is not of the correct type.");

			// A phase inside the duplicated set is replaced by its copy; one outside it stays
			// pointing at the original, so a copied vector can still link into the source model.
			var castTargetItem = (IRFlowVector)targetItem;

			//Check if we need to fix up SourcePhase
			if (SourcePhase == null) castTargetItem.SourcePhase = null;
			else if (duplicateMapping.ContainsKey(SourcePhase)) castTargetItem.SourcePhase = (Phase)duplicateMapping[SourcePhase];
			else castTargetItem.SourcePhase = SourcePhase;

			//Check if we need to fix up SinkPhase
			if (SinkPhase == null) castTargetItem.SinkPhase = null;
			else if (duplicateMapping.ContainsKey(SinkPhase)) castTargetItem.SinkPhase = (Phase)duplicateMapping[SinkPhase];
			else castTargetItem.SinkPhase = SinkPhase;

		}

		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// Creates an empty item with only the bound property name carried over, which
			// GetXObjectName later needs to choose the element name.
			return new IRFlowVector(parentItem) { BoundXObject = { PropertyName = BoundXObject.PropertyName } };
		}
		#endregion

	}
}
