/*
 * Holds seven string settings for one cube performance indicator, keeps them in step with a bound
 * XML element, and builds child entries from them. Every setting follows one pattern: a backing
 * field, a flag set when a change was recorded, and a count of accepted set calls. Setters respect
 * the node's read-only state and raise change notifications, and the emit methods write the
 * current values into attributes of the bound element. Copy, merge and duplication all assign
 * through those setters, so flags and notifications stay consistent. The DataRow constructor fills
 * the settings from a schema row first, then adds child entries for value, goal, status and trend,
 * in that order.
 */
namespace Ixvatro.Vivid.Model
{
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Flow.FlowFramework.Markup;
    using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Engine;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Data;
    
    
    [AstSchemaTypeBindingAttribute("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public class KpiCache : DisplayFolderCache
    {
        
        /// <summary>
        /// Backing store for Goal; the getter returns it as is, and it stays null until something
        /// assigns a value.
        /// </summary>
        private string _goal;
        
        /// <summary>
        /// Set to true only by a setter call that changes Goal while change events are enabled;
        /// Goal_EmitSingletonXml writes the attribute only when this is true, so a value stored
        /// with events disabled is never written out by that method.
        /// </summary>
        private bool _isGoalExplicitlySet;

        /// <summary>
        /// Incremented by every set call that passes the read-only check, including calls that
        /// store the same value again; for example, assigning "x" twice adds 2 here but records
        /// only one change.
        /// </summary>
        private int _countSetGoal;

        /// <summary>
        /// The Value, Status, Trend, StatusGraphic, TrendGraphic and Weight triples below follow
        /// exactly the same field, flag and counter rules as the Goal triple.
        /// </summary>
        private string _value;
        
        private bool _isValueExplicitlySet;

        private int _countSetValue;

        private string _status;
        
        private bool _isStatusExplicitlySet;

        private int _countSetStatus;

        private string _trend;
        
        private bool _isTrendExplicitlySet;

        private int _countSetTrend;

        private string _statusGraphic;
        
        private bool _isStatusGraphicExplicitlySet;

        private int _countSetStatusGraphic;

        private string _trendGraphic;
        
        private bool _isTrendGraphicExplicitlySet;

        private int _countSetTrendGraphic;

        private string _weight;
        
        private bool _isWeightExplicitlySet;

        private int _countSetWeight;
        
        [AstXNameBindingAttribute("Goal", PropertyRole.Attribute, SchemaType.String, false)]
        [System.ComponentModel.DisplayNameAttribute("Goal")]
        [System.ComponentModel.BrowsableAttribute(true)]
        public string Goal
        {
            get
            {
                return this._goal;
            }
            // Accepted assignments always go through four steps in order: count the call, store
            // the value if events are disabled, skip it if unchanged, otherwise store it, flag it
            // and notify.
            set
            {
                // When the node is read-only and no global override is active, the assignment is
                // dropped silently: no exception, no counter change and no event.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetGoal++;
                    // With the whole change infrastructure disabled, the value is stored raw and
                    // the method returns before the explicit-set flag or any notification, so bulk
                    // loads stay quiet.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._goal = value;
                        return;
                    }
                    // String inequality compares text, not references, so reassigning equal text
                    // raises nothing; null to "" counts as a change.
                    if ((this._goal != value))
                    {
                        // The previous value is captured before overwriting so the change event
                        // can report both the old and the new value.
                        string old = this._goal;
                        this._goal = value;
                        this._isGoalExplicitlySet = true;
                        this.VulcanOnPropertyChanged("Goal", old, this._goal);
                        // A notification target is optional; without one only the node's own
                        // property-changed path runs.
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Goal"));
                        }
                    }
                }
            }
        }
        
        [AstXNameBindingAttribute("Value", PropertyRole.Attribute, SchemaType.String, false)]
        [System.ComponentModel.DisplayNameAttribute("Value")]
        [System.ComponentModel.BrowsableAttribute(true)]
        public string Value
        {
            get
            {
                return this._value;
            }
            // Same guard, count, early store and change-check sequence as Goal, applied to the
            // Value field and its flag.
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetValue++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._value = value;
                        return;
                    }
                    if ((this._value != value))
                    {
                        string old = this._value;
                        this._value = value;
                        this._isValueExplicitlySet = true;
                        this.VulcanOnPropertyChanged("Value", old, this._value);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Value"));
                        }
                    }
                }
            }
        }
        
        [AstXNameBindingAttribute("Status", PropertyRole.Attribute, SchemaType.String, false)]
        [System.ComponentModel.DisplayNameAttribute("Status")]
        [System.ComponentModel.BrowsableAttribute(true)]
        public string Status
        {
            get
            {
                return this._status;
            }
            // Same sequence as Goal, applied to Status; its flag decides whether
            // Status_EmitSingletonXml writes the attribute.
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetStatus++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._status = value;
                        return;
                    }
                    if ((this._status != value))
                    {
                        string old = this._status;
                        this._status = value;
                        this._isStatusExplicitlySet = true;
                        this.VulcanOnPropertyChanged("Status", old, this._status);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Status"));
                        }
                    }
                }
            }
        }
        
        [AstXNameBindingAttribute("Trend", PropertyRole.Attribute, SchemaType.String, false)]
        [System.ComponentModel.DisplayNameAttribute("Trend")]
        [System.ComponentModel.BrowsableAttribute(true)]
        public string Trend
        {
            get
            {
                return this._trend;
            }
            // Same sequence as Goal, applied to Trend and its flag and counter.
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetTrend++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._trend = value;
                        return;
                    }
                    if ((this._trend != value))
                    {
                        string old = this._trend;
                        this._trend = value;
                        this._isTrendExplicitlySet = true;
                        this.VulcanOnPropertyChanged("Trend", old, this._trend);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Trend"));
                        }
                    }
                }
            }
        }
        
        [AstXNameBindingAttribute("StatusGraphic", PropertyRole.Attribute, SchemaType.String, false)]
        [System.ComponentModel.DisplayNameAttribute("Status Graphic")]
        [System.ComponentModel.BrowsableAttribute(true)]
        public string StatusGraphic
        {
            get
            {
                return this._statusGraphic;
            }
            // Same sequence as Goal, applied to StatusGraphic; the change event reports the name
            // "StatusGraphic", not the display name with a space.
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetStatusGraphic++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._statusGraphic = value;
                        return;
                    }
                    if ((this._statusGraphic != value))
                    {
                        string old = this._statusGraphic;
                        this._statusGraphic = value;
                        this._isStatusGraphicExplicitlySet = true;
                        this.VulcanOnPropertyChanged("StatusGraphic", old, this._statusGraphic);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("StatusGraphic"));
                        }
                    }
                }
            }
        }
        
        [AstXNameBindingAttribute("TrendGraphic", PropertyRole.Attribute, SchemaType.String, false)]
        [System.ComponentModel.DisplayNameAttribute("Trend Graphic")]
        [System.ComponentModel.BrowsableAttribute(true)]
        public string TrendGraphic
        {
            get
            {
                return this._trendGraphic;
            }
            // Same sequence as Goal, applied to TrendGraphic; events use the name "TrendGraphic".
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetTrendGraphic++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._trendGraphic = value;
                        return;
                    }
                    if ((this._trendGraphic != value))
                    {
                        string old = this._trendGraphic;
                        this._trendGraphic = value;
                        this._isTrendGraphicExplicitlySet = true;
                        this.VulcanOnPropertyChanged("TrendGraphic", old, this._trendGraphic);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TrendGraphic"));
                        }
                    }
                }
            }
        }
        
        [System.ComponentModel.DisplayNameAttribute("Weight")]
        [System.ComponentModel.BrowsableAttribute(true)]
        [AstXNameBindingAttribute("Weight", PropertyRole.Attribute, SchemaType.String, false)]
        public string Weight
        {
            get
            {
                return this._weight;
            }
            // Same sequence as Goal, applied to Weight; the value stays a string and is never
            // parsed as a number here.
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetWeight++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._weight = value;
                        return;
                    }
                    if ((this._weight != value))
                    {
                        string old = this._weight;
                        this._weight = value;
                        this._isWeightExplicitlySet = true;
                        this.VulcanOnPropertyChanged("Weight", old, this._weight);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Weight"));
                        }
                    }
                }
            }
        }
        
        // <summary>
        // Copy the state from the provided IFrameworkItem to the current object
        // </summary>
        // <param name="frameworkItem">Framework item that is the source of data to copy.  This should be the same type as the current object.</param>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {	
            // Base state is copied first, so the inherited members are in place before the
            // indicator settings are assigned.
            base.CopyFrom(frameworkItem, unboundReferences);	
            // A source of any other type gives null here, so only base state is copied and no
            // exception is raised.
            KpiCache sourceCopyFromItem = frameworkItem as KpiCache;
            
            if (sourceCopyFromItem != null)
            {
                // Assigning through the setters means the read-only guard, explicit-set flags and
                // notifications all apply; if the source holds null and this item already holds
                // null, nothing is flagged.
                this.Goal = sourceCopyFromItem.Goal;
                this.Value = sourceCopyFromItem.Value;
                this.Status = sourceCopyFromItem.Status;
                this.Trend = sourceCopyFromItem.Trend;
                this.StatusGraphic = sourceCopyFromItem.StatusGraphic;
                this.TrendGraphic = sourceCopyFromItem.TrendGraphic;
                this.Weight = sourceCopyFromItem.Weight;
            }
        } // End method CopyFrom
        
        // <summary>
        // Merge the state from the provided IFrameworkItem to the current object.
        // </summary>
        // <param name="frameworkItem">Framework item that is the source of data to copy.  This should be the same type as the current object.</param>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {	
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            KpiCache sourceMergeFromItem = frameworkItem as KpiCache;
            if (sourceMergeFromItem != null)
            {
                // The element is fetched once and reused for all seven attributes; if the bound
                // object is not an element, annotation is skipped and only the property
                // assignments run.
                XElement boundElement = this.BoundXObject.XObject as XElement;
                // For each setting, any framework-item annotation on the existing attribute is
                // replaced with this item before the new value is assigned, so the attribute is
                // tied to the merge target rather than the source.
                XName attName = XName.Get("Goal");
                if (boundElement != null)
                {
                    XAttribute attChanged = boundElement.Attribute(attName);
                    if ((attChanged != null))
                    {
                        attChanged.RemoveAnnotations(typeof(IFrameworkItem));
                        attChanged.AddAnnotation(this);
                    }
                }
                // The assignment comes after re-annotation, so any attribute change it triggers
                // acts on an attribute already annotated with this item.
                this.Goal = sourceMergeFromItem.Goal;
                // Same re-annotate-then-assign step as Goal, reusing attName for the Value
                // attribute.
                attName = XName.Get("Value");
                if (boundElement != null)
                {
                    XAttribute attChanged = boundElement.Attribute(attName);
                    if ((attChanged != null))
                    {
                        attChanged.RemoveAnnotations(typeof(IFrameworkItem));
                        attChanged.AddAnnotation(this);
                    }
                }
                this.Value = sourceMergeFromItem.Value;
                // Same step for Status.
                attName = XName.Get("Status");
                if (boundElement != null)
                {
                    XAttribute attChanged = boundElement.Attribute(attName);
                    if ((attChanged != null))
                    {
                        attChanged.RemoveAnnotations(typeof(IFrameworkItem));
                        attChanged.AddAnnotation(this);
                    }
                }
                this.Status = sourceMergeFromItem.Status;
                // Same step for Trend.
                attName = XName.Get("Trend");
                if (boundElement != null)
                {
                    XAttribute attChanged = boundElement.Attribute(attName);
                    if ((attChanged != null))
                    {
                        attChanged.RemoveAnnotations(typeof(IFrameworkItem));
                        attChanged.AddAnnotation(this);
                    }
                }
                this.Trend = sourceMergeFromItem.Trend;
                // Same step for StatusGraphic; a missing attribute simply skips annotation, and
                // the value is still merged.
                attName = XName.Get("StatusGraphic");
                if (boundElement != null)
                {
                    XAttribute attChanged = boundElement.Attribute(attName);
                    if ((attChanged != null))
                    {
                        attChanged.RemoveAnnotations(typeof(IFrameworkItem));
                        attChanged.AddAnnotation(this);
                    }
                }
                this.StatusGraphic = sourceMergeFromItem.StatusGraphic;
                // Same step for TrendGraphic.
                attName = XName.Get("TrendGraphic");
                if (boundElement != null)
                {
                    XAttribute attChanged = boundElement.Attribute(attName);
                    if ((attChanged != null))
                    {
                        attChanged.RemoveAnnotations(typeof(IFrameworkItem));
                        attChanged.AddAnnotation(this);
                    }
                }
                this.TrendGraphic = sourceMergeFromItem.TrendGraphic;
                // Same step for Weight, the last of the seven.
                attName = XName.Get("Weight");
                if (boundElement != null)
                {
                    XAttribute attChanged = boundElement.Attribute(attName);
                    if ((attChanged != null))
                    {
                        attChanged.RemoveAnnotations(typeof(IFrameworkItem));
                        attChanged.AddAnnotation(this);
                    }
                }
                this.Weight = sourceMergeFromItem.Weight;
            }
        } // End method MergeFrom
        
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {	
            // The base emits its own properties first; the checks below are independent,
            // case-sensitive name matches, and an unmatched name does nothing here.
            base.EmitXmlForAction(action, bimlFileManager);
            
            if ((action.PropertyName == "Goal"))
            {
                this.Goal_EmitSingletonXml();
            }
            
            if ((action.PropertyName == "Value"))
            {
                this.Value_EmitSingletonXml();
            }
            
            if ((action.PropertyName == "Status"))
            {
                this.Status_EmitSingletonXml();
            }
            
            if ((action.PropertyName == "Trend"))
            {
                this.Trend_EmitSingletonXml();
            }
            
            if ((action.PropertyName == "StatusGraphic"))
            {
                this.StatusGraphic_EmitSingletonXml();
            }
            
            if ((action.PropertyName == "TrendGraphic"))
            {
                this.TrendGraphic_EmitSingletonXml();
            }
            
            if ((action.PropertyName == "Weight"))
            {
                this.Weight_EmitSingletonXml();
            }
        } // End method EmitXmlForAction
        
        public override void EmitXmlForProperty(string propertyName, int index)
        {	
            // Routes one named property to its emit method after the base handles inherited names;
            // for example, "Trend" reaches only Trend_EmitSingletonXml.
            base.EmitXmlForProperty(propertyName, index);
            
            if ((propertyName == "Goal"))
            {
                this.Goal_EmitSingletonXml();
            }
            
            if ((propertyName == "Value"))
            {
                this.Value_EmitSingletonXml();
            }
            
            if ((propertyName == "Status"))
            {
                this.Status_EmitSingletonXml();
            }
            
            if ((propertyName == "Trend"))
            {
                this.Trend_EmitSingletonXml();
            }
            
            if ((propertyName == "StatusGraphic"))
            {
                this.StatusGraphic_EmitSingletonXml();
            }
            
            if ((propertyName == "TrendGraphic"))
            {
                this.TrendGraphic_EmitSingletonXml();
            }
            
            if ((propertyName == "Weight"))
            {
                this.Weight_EmitSingletonXml();
            }
        } // End method EmitXmlForProperty
        
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {	
            // Writes every setting after the base has emitted its part; each setting follows its
            // own null and explicit-set rules.
            base.EmitAllXml(bimlFileManager);
            this.Goal_EmitSingletonXml();
            this.Value_EmitSingletonXml();
            this.Status_EmitSingletonXml();
            this.Trend_EmitSingletonXml();
            this.StatusGraphic_EmitSingletonXml();
            this.TrendGraphic_EmitSingletonXml();
            this.Weight_EmitSingletonXml();
        }
        
        private void Goal_EmitSingletonXml()
        {	
            // Without an element-bound object this method makes no change.
            XElement boundXObject = this.BoundXObject.XObject as XElement;
            if ((boundXObject != null))
            {
                // A null Goal removes the attribute, so clearing the property deletes it from the
                // markup rather than writing an empty value.
                if ((Goal == null))
                {
                    XAttribute removed = boundXObject.Attribute(XName.Get("Goal"));
                    if ((removed != null))
                    {
                        removed.Remove();
                    }
                }
                else
                {
                    XName name = XName.Get("Goal");
                    // A non-null value is written only if a recorded change set the flag; an
                    // attribute already present stays untouched otherwise.
                    if (this._isGoalExplicitlySet)
                    {
                        // SetAttributeValue adds the attribute or replaces its value, so repeated
                        // emits never duplicate it.
                        boundXObject.SetAttributeValue(name, ((this.Goal == null) ? string.Empty : this.Goal.ToString()));
                    }
                }
            }
        }
        
        private void Value_EmitSingletonXml()
        {	
            // Same remove-on-null, write-if-flagged rule as Goal_EmitSingletonXml, for the Value
            // attribute.
            XElement boundXObject = this.BoundXObject.XObject as XElement;
            if ((boundXObject != null))
            {
                if ((Value == null))
                {
                    XAttribute removed = boundXObject.Attribute(XName.Get("Value"));
                    if ((removed != null))
                    {
                        removed.Remove();
                    }
                }
                else
                {
                    XName name = XName.Get("Value");
                    if (this._isValueExplicitlySet)
                    {
                        boundXObject.SetAttributeValue(name, ((this.Value == null) ? string.Empty : this.Value.ToString()));
                    }
                }
            }
        }
        
        private void Status_EmitSingletonXml()
        {	
            // Same rule for Status; an empty string is not null, so a flagged "" is written as an
            // empty attribute.
            XElement boundXObject = this.BoundXObject.XObject as XElement;
            if ((boundXObject != null))
            {
                if ((Status == null))
                {
                    XAttribute removed = boundXObject.Attribute(XName.Get("Status"));
                    if ((removed != null))
                    {
                        removed.Remove();
                    }
                }
                else
                {
                    XName name = XName.Get("Status");
                    if (this._isStatusExplicitlySet)
                    {
                        boundXObject.SetAttributeValue(name, ((this.Status == null) ? string.Empty : this.Status.ToString()));
                    }
                }
            }
        }
        
        private void Trend_EmitSingletonXml()
        {	
            // Same rule for Trend.
            XElement boundXObject = this.BoundXObject.XObject as XElement;
            if ((boundXObject != null))
            {
                if ((Trend == null))
                {
                    XAttribute removed = boundXObject.Attribute(XName.Get("Trend"));
                    if ((removed != null))
                    {
                        removed.Remove();
                    }
                }
                else
                {
                    XName name = XName.Get("Trend");
                    if (this._isTrendExplicitlySet)
                    {
                        boundXObject.SetAttributeValue(name, ((this.Trend == null) ? string.Empty : this.Trend.ToString()));
                    }
                }
            }
        }
        
        private void StatusGraphic_EmitSingletonXml()
        {	
            // Same rule for StatusGraphic.
            XElement boundXObject = this.BoundXObject.XObject as XElement;
            if ((boundXObject != null))
            {
                if ((StatusGraphic == null))
                {
                    XAttribute removed = boundXObject.Attribute(XName.Get("StatusGraphic"));
                    if ((removed != null))
                    {
                        removed.Remove();
                    }
                }
                else
                {
                    XName name = XName.Get("StatusGraphic");
                    if (this._isStatusGraphicExplicitlySet)
                    {
                        boundXObject.SetAttributeValue(name, ((this.StatusGraphic == null) ? string.Empty : this.StatusGraphic.ToString()));
                    }
                }
            }
        }
        
        private void TrendGraphic_EmitSingletonXml()
        {	
            // Same rule for TrendGraphic.
            XElement boundXObject = this.BoundXObject.XObject as XElement;
            if ((boundXObject != null))
            {
                if ((TrendGraphic == null))
                {
                    XAttribute removed = boundXObject.Attribute(XName.Get("TrendGraphic"));
                    if ((removed != null))
                    {
                        removed.Remove();
                    }
                }
                else
                {
                    XName name = XName.Get("TrendGraphic");
                    if (this._isTrendGraphicExplicitlySet)
                    {
                        boundXObject.SetAttributeValue(name, ((this.TrendGraphic == null) ? string.Empty : this.TrendGraphic.ToString()));
                    }
                }
            }
        }
        
        private void Weight_EmitSingletonXml()
        {	
            // Same rule for Weight.
            XElement boundXObject = this.BoundXObject.XObject as XElement;
            if ((boundXObject != null))
            {
                if ((Weight == null))
                {
                    XAttribute removed = boundXObject.Attribute(XName.Get("Weight"));
                    if ((removed != null))
                    {
                        removed.Remove();
                    }
                }
                else
                {
                    XName name = XName.Get("Weight");
                    if (this._isWeightExplicitlySet)
                    {
                        boundXObject.SetAttributeValue(name, ((this.Weight == null) ? string.Empty : this.Weight.ToString()));
                    }
                }
            }
        }
        
        /// <summary>
        /// Called once from the constructor; its body is empty, so construction adds nothing beyond
        /// the base constructor.
        /// </summary>
        private void InitializeAstNode()
        {	
        }

        // <summary>
        // This function performs validation for the current object.
        // </summary>
        public override void Validate(ValidationReporter validationReporter)
        {	
            // Only the base checks run; none of the seven settings are validated here, so any
            // string, including empty, is accepted.
            base.Validate(validationReporter);
        } // End Validate

        // <summary>
        // This will return a collection of independently defined IFrameworkItem objects contained in the current
        // object and all of its descendants in the AST.  
        // </summary>
        // <returns>A collection of IFrameworkItem objects.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {	
            // The result holds exactly what the base reports, because this class defines no
            // independently defined nodes of its own.
            VulcanCollection<IFrameworkItem> nodes = new VulcanCollection<IFrameworkItem>();
            nodes.AddRange(base.DefinedAstNodes());
            return nodes;
        } // End method DefinedAstNodes
        
        // <summary>
        // This function provides the XName associated with the current object.
        // </summary>
        // <returns>The XName object associated with the current object.</returns>
        public override System.Xml.Linq.XName GetXObjectName()
        {	
            // The element name comes unchanged from the base.
            return base.GetXObjectName();
        }
        
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {	
            // Returns a one-item list holding this item's ScopeBoundary.
            return new List<IScopeBoundary>{this.ScopeBoundary};
        }
        
        public override IFrameworkItem Duplicate()
        {	
            // All Duplicate overloads lead to the two-argument one; this one keeps the current
            // parent.
            return this.Duplicate(this.ParentItem);
        }

        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Keeps the current parent but reuses the caller's mapping, so items duplicated in one
            // pass share one source-to-copy map.
            return this.Duplicate(this.ParentItem, duplicateMapping);
        } // End Duplicate
        
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A fresh mapping means this duplication shares no prior source-to-copy pairs.
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The mapping must gain an entry keyed by this item here, because the next line
            // indexes it directly; a missing key would throw KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // The copy is first built as a bare target, then filled with values by DuplicateInto.
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        } // End method Duplicate

        
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {	
            // Base members are duplicated before the type check, so with a wrongly typed target
            // the base copy has already run when the exception is raised.
            base.DuplicateInto(targetItem, duplicateMapping);
            // A non-null target that is not a KpiCache or a subclass raises ArgumentException.
            if (((targetItem == null) 
                        || typeof(KpiCache).IsAssignableFrom(targetItem.GetType() )) == false)
            {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }
            KpiCache duplicateNodeTyped = ((KpiCache)(targetItem));
            // Values are read from the fields and written through the target's setters, so the
            // target's flags and notifications update and a read-only target keeps its old values.
            duplicateNodeTyped.Goal = this._goal;
            duplicateNodeTyped.Value = this._value;
            duplicateNodeTyped.Status = this._status;
            duplicateNodeTyped.Trend = this._trend;
            duplicateNodeTyped.StatusGraphic = this._statusGraphic;
            duplicateNodeTyped.TrendGraphic = this._trendGraphic;
            duplicateNodeTyped.Weight = this._weight;
        } // End method DuplicateInto

        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty item under the given parent; only the bound property name is
            // carried over, and the settings are left for DuplicateInto.
            KpiCache new_KpiCache = new KpiCache(parentItem);
            new_KpiCache.BoundXObject.PropertyName = this.BoundXObject.PropertyName;
            return new_KpiCache;
        }
        
        public KpiCache(IFrameworkItem parentItem) : 
                base(parentItem)
        {	
            // Runs after the base constructor has attached the item to its parent.
            this.InitializeAstNode();
        }
        
// <summary>
// Declaration and definition of constructor to initialize KpiCache properties from a DataRow
// </summary>
public KpiCache(DataRow row, CubeCache cube) : this(cube)
{
    // A null row leaves every setting null, so none of the IsNullOrEmpty checks below pass and no
    // child entries are added.
    if (row != null)
    {
	    // The DataRow indexer throws if a column is missing, and DBNull.ToString yields an empty
	    // string, so a null cell becomes "" rather than null.
	    Caption = row["KPI_CAPTION"].ToString();
	    Description = row["KPI_DESCRIPTION"].ToString();
	    DisplayFolder = row["KPI_DISPLAY_FOLDER"].ToString();
	    MeasureGroup = row["MEASUREGROUP_NAME"].ToString();
        DisplayFolderName = row["KPI_NAME"].ToString();
        // These assignments go through the setters; unless events are disabled, even "" differs
        // from the initial null and sets the explicit flag, so emitting later writes an empty
        // attribute.
        Value = row["KPI_VALUE"].ToString();
        Goal = row["KPI_GOAL"].ToString();
        Status = row["KPI_STATUS"].ToString();
        Trend = row["KPI_Trend"].ToString();
        StatusGraphic = row["KPI_STATUS_GRAPHIC"].ToString();
        TrendGraphic = row["KPI_TREND_GRAPHIC"].ToString();
        Weight = row["KPI_WEIGHT"].ToString();

        // For consistency between CubeMetaData member and other data structures which use Name/NameInCube
        Name = this.DisplayFolderName;
        // Name and NameInCube both take the value read from KPI_NAME, so all three names agree.
        NameInCube = this.DisplayFolderName;
    }

    // Children are added in the order Value, Goal, Status, Trend; for example, a row whose
    // KPI_GOAL is DBNull gives Goal "" and yields only Value, Status and Trend entries.
    if (!string.IsNullOrEmpty(this.Value))
    {
        // Each entry receives the caption, a fixed label, the expression and this item as owner.
        KpiElementCache item = new KpiElementCache(Caption, "Value", this.Value, this);
        Children.Add(item);
    }

    if (!string.IsNullOrEmpty(this.Goal))
    {
        KpiElementCache item = new KpiElementCache(Caption, "Goal", this.Goal, this);
        Children.Add(item);
    }

    if (!string.IsNullOrEmpty(this.Status))
    {
        // Status and Trend entries also receive their graphic, which may be "" when the expression
        // is present but the graphic cell is empty.
        KpiElementCache item = new KpiElementCache(Caption, "Status", this.Status, this.StatusGraphic, this);
        Children.Add(item);
    }

    if (!string.IsNullOrEmpty(this.Trend))
    {
        // As with Status, the Trend entry is added only when the Trend expression is non-empty,
        // whatever TrendGraphic holds.
        KpiElementCache item = new KpiElementCache(Caption, "Trend", this.Trend, this.TrendGraphic, this);
        Children.Add(item);
    }
}
    }
}
