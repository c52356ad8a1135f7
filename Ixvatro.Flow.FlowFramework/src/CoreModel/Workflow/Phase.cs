/*
 * Abstract model node for a workflow phase that holds two definition values, a workflow unique
 * name and an input type, each bound to an XML attribute of the same name. The setters honour the
 * read-only state, count every accepted assignment, record that the value was set explicitly and
 * raise change notifications. The emit methods then write or remove the matching attribute on the
 * bound element. CopyFrom, MergeFrom and DuplicateInto move both values between phases through
 * those setters, so the same rules apply. Each override calls its base first, and every Duplicate
 * overload here throws, so concrete subclasses must supply their own.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow
{
	[AstSchemaTypeBinding("", @"http://schemas.ixvatro.com/FlowModel.xsd")]
	public abstract class Phase : NamedCoreFrameworkItem
	{
		#region Add Properties Region

		private string _workflowUniqueName;
		/// <summary>
		/// Becomes true only when the setter changes the value with change notification enabled;
		/// the emit method writes a non-null name only while this is true.
		/// </summary>
		private bool _isWorkflowUniqueNameExplicitlySet = false;
		/// <summary>
		/// Counts every accepted assignment, including ones that store the same value or skip
		/// notification.
		/// </summary>
		private int _countSetWorkflowUniqueName;

		/// <summary>
		/// Gets or sets the value of WorkflowUniqueName.
		/// </summary>
		[Browsable(false)]
		[AstXNameBinding("WorkflowUniqueName", PropertyRole.Definition, SchemaType.Attribute, false )]
		[DisplayName("Workflow Unique Name")]
		public string WorkflowUniqueName
		{
			get {
				return _workflowUniqueName;
			}
			set {
				// When the node is read-only and the global override is off, the assignment is
				// silently dropped: no count, no change, no event.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetWorkflowUniqueName++;

					// Fast path: the value is stored but the explicit-set flag stays unchanged and
					// no event is raised, so a value assigned here alone is not written to XML by
					// the emit method.
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_workflowUniqueName = value;
						return;
					}

					// String comparison is by value, so assigning an equal string raises nothing
					// and leaves the explicit-set flag as it was.
					if (_workflowUniqueName != value)
					{
						string oldValue = _workflowUniqueName;
						_workflowUniqueName = value;
						_isWorkflowUniqueNameExplicitlySet = true;
						
						// The field is updated before both notifications, so handlers already read
						// the new value.
						VulcanOnPropertyChanged("WorkflowUniqueName", oldValue, _workflowUniqueName);
						
						if (PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("WorkflowUniqueName"));
						}
					}
				}
			}
		}

		private Type _inputIRType;
		private bool _isInputIRTypeExplicitlySet = false;
		private int _countSetInputIRType;

		/// <summary>
		/// Gets or sets the value of InputIRType.
		/// </summary>
		[Browsable(false)]
		[AstXNameBinding("InputIRType", PropertyRole.Definition, SchemaType.Attribute, false )]
		[DisplayName("Input IR Type")]
		public Type InputIRType
		{
			get {
				return _inputIRType;
			}
			set {
				// Same rules as the WorkflowUniqueName setter: read-only check, counting, fast
				// path, then change detection and notification.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetInputIRType++;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_inputIRType = value;
						return;
					}

					if (_inputIRType != value)
					{
						Type oldValue = _inputIRType;
						_inputIRType = value;
						_isInputIRTypeExplicitlySet = true;
						
						VulcanOnPropertyChanged("InputIRType", oldValue, _inputIRType);
						
						if (PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("InputIRType"));
						}
					}
				}
			}
		}
		#endregion

		#region IFrameworkItem Region

		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			base.CopyFrom(frameworkItem, unboundReferences);
			// A source that is not a Phase only gets the base values copied.
			Phase rhs = frameworkItem as Phase;

			if (rhs != null)
			{
				// Assigning through the setters means a read-only target ignores the copy and a
				// real change raises notifications.
				WorkflowUniqueName = rhs.WorkflowUniqueName;
				InputIRType = rhs.InputIRType;
			}
		}

		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			Phase rhs = frameworkItem as Phase;

			if (rhs != null)
			{
				// Before each value is overwritten, the existing XML attribute is re-annotated so
				// its IFrameworkItem annotation points at this item; if the bound object is not an
				// element, only the values are merged.
				XElement xObject = BoundXObject.XObject as XElement;
				XName localName = XName.Get("WorkflowUniqueName");
				if (xObject != null)
				{
					XAttribute xObject1 = xObject.Attribute(localName);
					if (xObject1 != null)
					{
						// Removing every IFrameworkItem annotation first leaves this item as the
						// attribute's only owner annotation.
						xObject1.RemoveAnnotations(typeof(IFrameworkItem));
						xObject1.AddAnnotation(this);
					}
				}
				WorkflowUniqueName = rhs.WorkflowUniqueName;

				localName = XName.Get("InputIRType");
				if (xObject != null)
				{
					XAttribute xObject2 = xObject.Attribute(localName);
					if (xObject2 != null)
					{
						xObject2.RemoveAnnotations(typeof(IFrameworkItem));
						xObject2.AddAnnotation(this);
					}
				}
				InputIRType = rhs.InputIRType;
			}
		}

		public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
		{
			base.EmitXmlForAction(action, bimlFileManager);
			// Two independent checks: the property name matches the attribute name, and a name
			// matching neither emits nothing beyond the base.
			if (action.PropertyName == "WorkflowUniqueName")
			{
				WorkflowUniqueName_EmitSingletonXml();
			}
			if (action.PropertyName == "InputIRType")
			{
				InputIRType_EmitSingletonXml();
			}
		}

		public override void EmitXmlForProperty(string propertyName, int index)
		{
			base.EmitXmlForProperty(propertyName, index);
			if (propertyName == "WorkflowUniqueName")
			{
				WorkflowUniqueName_EmitSingletonXml();
			}
			if (propertyName == "InputIRType")
			{
				InputIRType_EmitSingletonXml();
			}
		}

		public override void EmitAllXml(BimlFileManager bimlFileManager)
		{
			base.EmitAllXml(bimlFileManager);
			// Writes both attributes in full, for example after the whole node is emitted.
			WorkflowUniqueName_EmitSingletonXml();
			InputIRType_EmitSingletonXml();
		}

		private void WorkflowUniqueName_EmitSingletonXml()
		{
			// Only an element can carry the attribute; any other bound object leaves the markup
			// unchanged.
			XElement xObject = BoundXObject.XObject as XElement;
			if (xObject != null)
			{
				// A null value always removes the attribute, whatever the explicit-set flag says.
				if (WorkflowUniqueName == null)
				{
					XAttribute xObject1 = xObject.Attribute(XName.Get("WorkflowUniqueName"));
					if (xObject1 != null)
					{
						xObject1.Remove();
					}
				}
				else
				{
					XName localName = XName.Get("WorkflowUniqueName");
					// A non-null value is written only if it was explicitly set. Otherwise an
					// existing attribute keeps its text, and no attribute is added.
					if (_isWorkflowUniqueNameExplicitlySet)
					{
						xObject.SetAttributeValue(localName, WorkflowUniqueName == null ? string.Empty : WorkflowUniqueName.ToString());
					}
				}
			}
		}

		private void InputIRType_EmitSingletonXml()
		{
			XElement xObject = BoundXObject.XObject as XElement;
			if (xObject != null)
			{
				if (InputIRType == null)
				{
					XAttribute xObject2 = xObject.Attribute(XName.Get("InputIRType"));
					if (xObject2 != null)
					{
						xObject2.Remove();
					}
				}
				else
				{
					XName localName = XName.Get("InputIRType");
					if (_isInputIRTypeExplicitlySet)
					{
						// Type.ToString gives the type's full name, for example typeof(string) is
						// written as System.String.
						xObject.SetAttributeValue(localName, InputIRType.ToString());
					}
				}
			}
		}

		private void InitializeAstNode()
		{
		}

		public override void Validate(ValidationReporter validationReporter)
		{
			base.Validate(validationReporter);
		}
		#endregion

		/// <summary>
		/// Adds no nodes of its own; returns a new list holding the base nodes.
		/// </summary>
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			VulcanCollection<IFrameworkItem> list = new VulcanCollection<IFrameworkItem>();
			list.AddRange(base.DefinedAstNodes());

			return list;
		}

		/// <summary>
		/// The XML name depends on where the phase sits. Under a PhaseWorkflow's Phases it is the
		/// namespaced Phase element. As an IRFlowVector's SourcePhase or SinkPhase it is the
		/// unqualified SourcePhaseName or SinkPhaseName.
		/// </summary>
		public override XName GetXObjectName()
		{
			if (ParentItem is PhaseWorkflow && BoundXObject.PropertyName == "Phases")
			{
				XName result = XName.Get("Phase", "http://schemas.ixvatro.com/FlowModel.xsd");
				return result;
			}
			if (ParentItem is IRFlowVector && BoundXObject.PropertyName == "SourcePhase")
			{
				XName result = XName.Get("SourcePhaseName");
				return result;
			}
			if (ParentItem is IRFlowVector && BoundXObject.PropertyName == "SinkPhase")
			{
				XName result = XName.Get("SinkPhaseName");
				return result;
			}
			return base.GetXObjectName();
		}

		public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			// The phase's own scope boundary is its only one; a new list is built on each call.
			return new System.Collections.Generic.List<IScopeBoundary> { ScopeBoundary };
		}

		#region IDuplicatable Members

		public override IFrameworkItem Duplicate()
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		public override IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		public override void DuplicateInto(IFrameworkItem targetItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The base copy runs before the type check, so with a wrong target the base values may
			// already be copied when the exception is thrown.
			base.DuplicateInto(targetItem, duplicateMapping);

			// Any Phase subclass is accepted; a null target also throws ArgumentException.
			if(targetItem == null || !typeof(Phase).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}

			Phase newItem = (Phase)targetItem;
			// Copied through the setters, so a read-only target keeps its old values.
			newItem.WorkflowUniqueName = this.WorkflowUniqueName;
			newItem.InputIRType = this.InputIRType;
		}

		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		#endregion

		protected Phase(IFrameworkItem parentItem)
			:
			base(parentItem)
		{
			InitializeAstNode();
		}
	}
}
