/*
 * Represents a display folder node that adds two settings, InDimension and DisplayFolderName, to
 * what MeasureCache already holds. Both setters follow one pattern: they honour read-only state,
 * count every accepted set, and only on a real change mark the value as explicitly set and raise
 * notifications. The emit methods write these settings to the bound XML element, and a value never
 * marked explicitly set is not written. CopyFrom, MergeFrom, DuplicateInto and the name-taking
 * constructor all assign through the setters, so they follow the same rules. The name-taking
 * constructor also builds a bracketed qualified Name from the parent item's name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Vivid.Model
{
    /// <summary>
    ///     Representation of a display folder in a tabular cube.
    /// </summary>
    [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public class DisplayFolderCache : MeasureCache
    {
        private bool _inDimension;
        /// <summary>
        /// Becomes true only when the setter sees a real change while change events are enabled.
        /// InDimension_EmitSingletonXml writes the attribute only when this is true, so a value
        /// never changed through the setter is left out of the XML.
        /// </summary>
        private bool _isInDimensionExplicitlySet;
        /// <summary>
        /// Counts every set that passes the read-only check, including sets to the same value and
        /// sets made while change events are disabled.
        /// </summary>
        private int _countSetInDimension;

        /// <summary>
        ///     Gets or sets InDimension
        /// </summary>
        /// <value>The InDimension attribute.</value>        
        [System.ComponentModel.DisplayName("In Dimension")]
        [AstXNameBinding("InDimension", PropertyRole.PrimaryValue)]
        [System.ComponentModel.Browsable(true)]
        public bool InDimension
        {
            get { return _inDimension; }
            set
            {
                // On a read-only node the assignment is silently dropped unless the global
                // override flag is on.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetInDimension++;

                    // With change events disabled, the value is stored without setting the
                    // explicit flag or notifying. A later emit therefore skips it.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _inDimension = value;
                        return;
                    }

                    // Assigning the current value does nothing more, so repeated equal sets raise
                    // at most one notification.
                    if (_inDimension != value)
                    {
                        // The old value is kept before assignment so the change event can report
                        // both the before and after values.
                        bool beforeValue = _inDimension;
                        _inDimension = value;
                        _isInDimensionExplicitlySet = true;
                        VulcanOnPropertyChanged("InDimension", beforeValue, _inDimension);

                        if (PropertyChangeNotificationTarget != null)
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this,
                                                                                            new System.ComponentModel.
                                                                                                PropertyChangedEventArgs
                                                                                                ("InDimension"));
                    }
                }
            }
        }

        private string _displayFolderName;
        private bool _isDisplayFolderNameExplicitlySet;
        private int _countSetDisplayFolderName;

        /// <summary>
        ///     Gets or sets DisplayFolderName
        /// </summary>
        /// <value>The DisplayFolderName element.</value>        
        [System.ComponentModel.DisplayName("Display Folder Name")]
        [System.ComponentModel.Browsable(true)]
        [AstXNameBinding("DisplayFolderName", PropertyRole.PrimaryValue)]
        public string DisplayFolderName
        {
            get { return _displayFolderName; }
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetDisplayFolderName++;

                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _displayFolderName = value;
                        return;
                    }

                    // String inequality compares by value, so assigning an equal string raises no
                    // event and leaves the explicit flag untouched.
                    if (_displayFolderName != value)
                    {
                        string beforeValue = _displayFolderName;
                        _displayFolderName = value;
                        _isDisplayFolderNameExplicitlySet = true;
                        VulcanOnPropertyChanged("DisplayFolderName", beforeValue, _displayFolderName);

                        if (PropertyChangeNotificationTarget != null)
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this,
                                                                                            new System.ComponentModel.
                                                                                                PropertyChangedEventArgs
                                                                                                ("DisplayFolderName"));
                    }
                }
            }
        }

        /// <summary>
        /// The base state is copied first. The two settings are then taken only when the source is
        /// a DisplayFolderCache. Because they go through the setters, a read-only target ignores
        /// them.
        /// </summary>
        public override void CopyFrom(IFrameworkItem frameworkItem,
                                      UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);

            var typedItem = frameworkItem as DisplayFolderCache;
            if (typedItem != null)
            {
                InDimension = typedItem.InDimension;
                DisplayFolderName = typedItem.DisplayFolderName;
            }
        }

        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            // A source of any other type merges only the base state.
            var typedItem = frameworkItem as DisplayFolderCache;

            if (typedItem != null)
            {
                XElement typedXElement = BoundXObject.XObject as XElement;
                XName name;
                if (typedXElement != null)
                {
                    name = XName.Get("InDimension");
                    XAttribute attr = typedXElement.Attribute(name);
                    if (attr != null)
                    {
                        // Drops any framework item annotation on the existing attribute and tags
                        // it with this node, so the attribute maps back to this item after the
                        // merge. The tag is set before the value is assigned.
                        attr.RemoveAnnotations(typeof(IFrameworkItem));
                        attr.AddAnnotation(this);
                    }
                }

                InDimension = typedItem.InDimension;
                if (typedXElement != null)
                {
                    name = XName.Get("DisplayFolderName");
                    XAttribute attr = typedXElement.Attribute(name);
                    if (attr != null)
                    {
                        attr.RemoveAnnotations(typeof(IFrameworkItem));
                        attr.AddAnnotation(this);
                    }
                }

                DisplayFolderName = typedItem.DisplayFolderName;
            }
        }

        /// <summary>
        /// Only actions for these two property names emit here. Any other property is left to the
        /// base call.
        /// </summary>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            base.EmitXmlForAction(action, bimlFileManager);

            if (action.PropertyName == "InDimension") InDimension_EmitSingletonXml();
            if (action.PropertyName == "DisplayFolderName") DisplayFolderName_EmitSingletonXml();
        }

        /// <summary>
        /// The index argument is passed only to the base, because both properties here are single
        /// values.
        /// </summary>
        public override void EmitXmlForProperty(string propertyName, int index = 0)
        {
            base.EmitXmlForProperty(propertyName, index);

            if (propertyName == "InDimension") InDimension_EmitSingletonXml();
            if (propertyName == "DisplayFolderName") DisplayFolderName_EmitSingletonXml();
        }

        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);

            // The base content is emitted before these two attributes on every full emit.
            InDimension_EmitSingletonXml();
            DisplayFolderName_EmitSingletonXml();
        }

        private void InDimension_EmitSingletonXml()
        {
            var xElement = BoundXObject.XObject as XElement;
            if (xElement != null)
            {
                XName name = XName.Get("InDimension");

                // bool.ToString gives "True" or "False". Lowercasing makes it "true" or "false",
                // the XML boolean form.
                if (_isInDimensionExplicitlySet)
                    xElement.SetAttributeValue(name, InDimension.ToString().ToLowerInvariant());

            }
        }
        private void DisplayFolderName_EmitSingletonXml()
        {
            var xElement = BoundXObject.XObject as XElement;
            if (xElement != null)
            {
                // A null name removes the attribute whether or not it was explicitly set. A
                // non-null name is written only when the explicit flag is true.
                if (DisplayFolderName == null)
                {
                    XAttribute attributeToRemove = xElement.Attribute(XName.Get("DisplayFolderName"));
                    if (attributeToRemove != null)
                        attributeToRemove.Remove();
                }
                else
                {
                    XName name = XName.Get("DisplayFolderName");

                    if (_isDisplayFolderNameExplicitlySet)
                        xElement.SetAttributeValue(name, DisplayFolderName == null
                                                            ? string.Empty
                                                            : DisplayFolderName.ToString());
                }
            }
        }

        #region Framework Methods

        #region Public

        private void InitializeAstNode()
        {

        }

        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // This node defines no child nodes of its own, so the list holds only what the base
            // returns.
            VulcanCollection<IFrameworkItem> nodes = new VulcanCollection<IFrameworkItem>();

            nodes.AddRange(base.DefinedAstNodes());

            return nodes;
        }

        public override XName GetXObjectName()
        {
            return base.GetXObjectName();
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Binding lookups from this node are bounded only by its own ScopeBoundary.
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        public override IFrameworkItem Duplicate()
        {
            // The Duplicate overloads default the parent to ParentItem and the mapping to a new
            // empty dictionary. All of them end in the four-argument form.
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
            // The symbol table fills the mapping with a target for this node. The indexer below
            // throws if no entry for this was added. The values are then copied into that target,
            // which is returned.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received base state when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);

            // Accepts DisplayFolderCache or any subclass. A null target or any other type gets an
            // ArgumentException.
            if (targetItem == null || !typeof(DisplayFolderCache).IsAssignableFrom(targetItem.GetType()))
                throw new ArgumentException("Provided target node is not of the correct type.");

            var typedTarget = (DisplayFolderCache)targetItem;

            typedTarget.InDimension = InDimension;
            typedTarget.DisplayFolderName = DisplayFolderName;
        }

        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node under parentItem that carries only the bound property name.
            // Its values arrive later through DuplicateInto.
            return new DisplayFolderCache(parentItem) { BoundXObject = { PropertyName = BoundXObject.PropertyName } };
        }

        public DisplayFolderCache(IFrameworkItem parentItem)
            : base(parentItem)
        {
            InitializeAstNode();
        }

        public DisplayFolderCache()
        {
            InitializeAstNode();
        }

        #endregion
        #endregion

        public DisplayFolderCache(string name, CubeItemCache itemCache)
            : this((IFrameworkItem)itemCache)
        {
            InitializeAstNode();

            // The single given name becomes the caption, the folder name and the non-unique name.
            Caption = name;
            DisplayFolderName = name;
            NonUniqueName = name;
            // When the parent name is null, the constructor stops here. Name is then left unset
            // and InDimension keeps its default false.
            if (itemCache.Name == null)
                return;
            // With the name Budget, a parent named Sales gives "[Sales].[Budget]". A parent named
            // "[Sales]" is already bracketed and also gives "[Sales].[Budget]". An empty parent
            // name gives plain "Budget".
            if(string.IsNullOrEmpty(itemCache.Name))
            {
                Name = NonUniqueName;
            }
            else if (itemCache.Name[0] == '[')
                Name = string.Format(CultureInfo.CurrentCulture, "{0}.[{1}]", new object[] { itemCache.Name, NonUniqueName });
            else
                Name = string.Format(CultureInfo.CurrentCulture, "[{0}].[{1}]",
                    new object[] { itemCache.Name, NonUniqueName });
            // The flag is marked explicitly set only when the result is true, since false equals
            // the default and the setter sees no change.
            InDimension = IsInDimension(itemCache);
        }

        /// <summary>
        /// A parent folder passes on its own setting. A measure parent gives false, and any other
        /// parent gives true. The folder test must come first, because a DisplayFolderCache is also
        /// a MeasureCache and would otherwise always yield false.
        /// </summary>
        private static bool IsInDimension(CubeItemCache itemCache)
        {
            var typedCache = itemCache as DisplayFolderCache;
            if (typedCache != null)
                return typedCache.InDimension;

            var cache = itemCache as MeasureCache;
            return cache == null;
        }
    }
}
