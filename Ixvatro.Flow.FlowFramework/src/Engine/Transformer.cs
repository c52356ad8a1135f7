/*
 * Expands script templates into text, loads that text as XML, parses it into framework items and
 * attaches the result to an existing item tree. CallBimlScript and its variants find the template
 * content, match positional values to the template's property directives in order, then compile
 * and run it. ApplyAllTemplates first compiles every templated file, then runs the compiled
 * results in ascending tier order and applies each output with the merge mode named in its
 * settings. The parse methods all set the static SideEffectManager.SideEffectMode, which they
 * share, so calls must not interleave. Replacing a node captures references that point into it as
 * placeholder bindings, swaps the node in its parent, then queues those bindings again under the
 * new node's scoped name.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Lowering;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Utility.Validation;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// Has no fields of its own; state lives in the arguments and in the static flags on
    /// SideEffectManager and VulcanNotifyPropertyChanged, which several methods set while they
    /// work.
    /// </summary>
    public static class Transformer
    {
        /// <summary>
        /// Resolves the script path against basePath or this assembly, reads the file and hands the
        /// text to CallBimlScriptWithContent, with the resolved path as the template identity for
        /// error positions. A failed lookup goes to validationReporter, or is thrown when
        /// validationReporter is null, and the method returns an empty string, never null.
        /// </summary>
        public static string CallBimlScript(ValidationReporter validationReporter, string basePath, string bimlScriptFilePath, object rootItem, object targetItem, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports, params object[] properties)
        {
            // A separate reporter isolates lookup errors, so HasErrors reflects only this path
            // resolution and not items the caller's reporter already holds.
            ValidationReporter internalValidationReporter = new ValidationReporter();
            string templatePath = PathResolver.GetAmbiguousFilePath("CallBimlScript", basePath, Assembly.GetExecutingAssembly(), bimlScriptFilePath, internalValidationReporter);

            if (internalValidationReporter.HasErrors)
            {
                Report(validationReporter, internalValidationReporter);
                return string.Empty;
            }
            
            // The resolved path is read, not the raw argument, so a relative name is read from
            // wherever the resolver found it.
            string templateContent = File.ReadAllText(templatePath);

            return CallBimlScriptWithContent(validationReporter, templatePath, templateContent, rootItem, targetItem, standardAssemblyReferences, standardImports, properties);
        }

        /// <summary>
        /// Loads the assembly at assemblyPath and reads the named resource from it as the template
        /// text. The private reporter is checked after each step because reading the resource needs
        /// the loaded assembly.
        /// </summary>
        public static string CallBimlScriptFromResource(ValidationReporter validationReporter, string assemblyPath, string resourceName, object rootItem, object targetItem, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports, params object[] properties)
        {
            ValidationReporter internalValidationReporter = new ValidationReporter();
            // The final false is passed straight to the resolver; any failure here stops the call
            // before the resource is read.
            Assembly assembly = PathResolver.GetAssembly("CallBimlScriptFromResource", Assembly.GetExecutingAssembly(), assemblyPath, internalValidationReporter, false);

            if (internalValidationReporter.HasErrors)
            {
                Report(validationReporter, internalValidationReporter);
                return string.Empty;
            }

            // The same private reporter collects this step's errors; it was empty on entry, so
            // HasErrors below refers to this step alone.
            string templateContent = PathResolver.GetResourceText("CallBimlScriptFromResource", assembly, resourceName, internalValidationReporter);

            if (internalValidationReporter.HasErrors)
            {
                Report(validationReporter, internalValidationReporter);
                return string.Empty;
            }

            // The synthetic path joins the assembly location and the resource name with a dot,
            // e.g. lib/A.dll and X.biml give lib/A.dll.X.biml. It only identifies the template in
            // error reports and is never read from disk.
            string templatePath = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", assembly.Location, resourceName);
            
            return CallBimlScriptWithContent(validationReporter, templatePath, templateContent, rootItem, targetItem, standardAssemblyReferences, standardImports, properties);
        }

        /// <summary>
        /// Sets up a template host whose RootNode and TargetNode are typed from the runtime types
        /// of rootItem and targetItem, so neither may be null. The template is parsed once to read
        /// its property directives, and the supplied values are checked against them and registered
        /// by name. Only then is the template compiled and run. The result is the expanded text, or
        /// an empty string when a check or the compilation fails and a reporter is present.
        /// </summary>
        public static string CallBimlScriptWithContent(ValidationReporter validationReporter, string templatePath, string templateContent, object rootItem, object targetItem, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports, params object[] properties)
        {
            LoweringTemplateHost templateHost = new LoweringTemplateHost { RootItemType = rootItem.GetType(), TargetItemType = targetItem.GetType(), RootItemPropertyName = "RootNode", TargetItemPropertyName = "TargetNode", ValidationReporter = validationReporter };

            // The framework item assembly and the target's own assembly are always referenced, so
            // template code can use the model types without declaring references to them.
            templateHost.AddStandardAssemblyReference(typeof(IFrameworkItem).Assembly.Location);
            templateHost.AddStandardAssemblyReference(targetItem.GetType().Assembly.Location);

            // Null collections of extra references or imports are allowed and are skipped.
            if (standardAssemblyReferences != null)
            {
                foreach (string standardAssemblyReference in standardAssemblyReferences)
                {
                    templateHost.AddStandardAssemblyReference(standardAssemblyReference);
                }
            }

            if (standardImports != null)
            {
                foreach (string standardImport in standardImports)
                {
                    templateHost.AddStandardImport(standardImport);
                }
            }

            // The items are assigned before any parsing or processing, so they are already set on
            // the host when the template is compiled and run.
            templateHost.RootItem = rootItem;
            templateHost.TargetItem = targetItem;

            // Extract all properties that are statically declared in the file
            ParsedTemplate parsedTemplate = templateHost.ParseTemplate(templateContent);
            // Only directives named exactly "property" count. Their order in the template decides
            // which positional value each one receives.
            List<Directive> propertyDirectives = parsedTemplate.Directives.Where(item => item.Name == "property").ToList();

            // properties is null only when a caller passes null explicitly for the params array. A
            // call with no extra arguments gives an empty array and takes the else branch, where
            // the count check still applies.
            if (properties == null)
            {
                if (propertyDirectives.Count > 0)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, "BimlScript expected {0} properties, but none were supplied", propertyDirectives.Count);

                    if (validationReporter == null)
                    {
                        throw new InvalidOperationException(message);
                    }
                    
                    validationReporter.Report(templatePath, templatePath, 1, 1, Severity.Error, null, message, "Provide required properties");
                    return string.Empty;
                }
            }
            else
            {
                var suppliedProperties = properties.ToList();
                
                // Verify that all required properties have been provided
                if (propertyDirectives.Count != suppliedProperties.Count)
                {
                    // The counts must match exactly. For example, a template with two property
                    // directives called with three values fails here with "expected 2, but 3",
                    // before any compilation.
                    string message = string.Format(CultureInfo.InvariantCulture, "BimlScript expected {0} properties, but {1} were supplied", propertyDirectives.Count, suppliedProperties.Count);

                    if (validationReporter == null)
                    {
                        throw new InvalidOperationException(message);
                    }

                    validationReporter.Report(templatePath, templatePath, 1, 1, Severity.Error, null, message, "Provide required properties");
                    return string.Empty;
                }

                // All required properties are supplied.
                // Add them to the host so that they can be used by the templating system
                for (int index = 0; index < propertyDirectives.Count; index++)
                {
                    // The index-th directive's name attribute is paired with the index-th value,
                    // so a template that declares A then B receives properties[0] as A and
                    // properties[1] as B.
                    string directiveName = propertyDirectives[index].Attributes["name"];
                    templateHost.ProvidedProperties.Add(directiveName, suppliedProperties[index]);
                }
            }

            // The template path is passed so compiler diagnostics point at the template file, or
            // at the synthetic resource path.
            TemplatingResults templatingResults = templateHost.ProcessTemplate(templateContent, templatePath);

            // Any error stops the call here. Warnings alone do not, but they are not reported on
            // this path.
            if (templatingResults.Errors.HasErrors)
            {
                Report(validationReporter, templatingResults);
                return string.Empty;
            }
            
            // Runs the compiled template. Exceptions thrown by template code are not caught here
            // and reach the caller.
            return templatingResults.CompiledTemplate.Run();
        }

        /// <summary>
        /// Forwards every compiler diagnostic, warnings included, to the reporter. When no reporter
        /// exists, it joins all the entries' text into one exception message instead, so a
        /// null-reporter caller never gets a silent empty result.
        /// </summary>
        private static void Report(ValidationReporter validationReporter, TemplatingResults templatingResults)
        {
            if (validationReporter == null)
            {
                StringBuilder message = new StringBuilder();
                message.AppendLine("Errors were generated while compiling the BimlScript:");

                // Each entry's ToString carries its own file, position and text, one line per
                // entry under the heading line.
                foreach (CompilerError compilerError in templatingResults.Errors)
                {
                    message.AppendLine(compilerError.ToString());
                }

                throw new InvalidOperationException(message.ToString());
            }

            foreach (CompilerError compilerError in templatingResults.Errors)
            {
                validationReporter.Report(new ValidationItem(compilerError));
            }
        }

        /// <summary>
        /// Forwards the private reporter's items to the caller's reporter, or throws with all their
        /// text when there is no caller reporter. Throwing here keeps the null-reporter behaviour
        /// the same as for compiler errors.
        /// </summary>
        private static void Report(ValidationReporter validationReporter, ValidationReporter internalValidationReporter)
        {
            if (validationReporter == null)
            {
                StringBuilder message = new StringBuilder();
                message.AppendLine("Errors were generated while compiling the BimlScript:");

                foreach (ValidationItem validationItem in internalValidationReporter.ValidationItems)
                {
                    message.AppendLine(validationItem.ToString());
                }

                throw new InvalidOperationException(message.ToString());
            }

            validationReporter.Report(internalValidationReporter);
        }
        
        /// <summary>
        /// Parses a whole expanded document into a new root of rootType, collecting references it
        /// cannot bind yet into newUnboundReferences. The side-effect mode is set to
        /// ConsistencySideEffects afterward, whatever it was on entry.
        /// </summary>
        public static IRootItem ParseRoot(BimlFile bimlFile, string outputContent, string defaultNamespace, System.Type rootType, UnboundReferences newUnboundReferences, bool forceDisableIncrementalChangeTracking, XmlSchemaSet schemaSet, ValidationReporter validationReporter)
        {
            // Parsing runs with side effects turned off. The mode is a static value shared by
            // every parse method in this class.
            SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
            
            try
            {
                return AstParser.Parse(bimlFile, outputContent, defaultNamespace, rootType, newUnboundReferences, forceDisableIncrementalChangeTracking, schemaSet, validationReporter);
            }
            finally
            {
                SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
            }
        }

        /// <summary>
        /// Builds a fresh item of the type that the target's parent property expects for the
        /// element name, and parses input into it. targetNode itself is only read for its parent
        /// and property name and is not changed. The new item is created against the parent's file
        /// but is not placed in any collection or property here; ApplyLocalReplace attaches it
        /// through ReplaceItem.
        /// </summary>
        public static IFrameworkItem ParseItem(IFrameworkItem targetNode, string input, string defaultNamespace, Type rootType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking)
        {
            SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
            
            try
            {
                // Retrieve contextual information about the node that is being processed.
                IFrameworkItem targetParentItem = targetNode.ParentItem;
                // targetNode must be bound under a parent property; that property decides which
                // element types are allowed.
                string targetParentPropertyName = targetNode.BoundXObject.PropertyName;

                // No file or schema is passed, so the text goes straight to XElement.Parse without
                // schema validation, and malformed XML surfaces as an XmlException.
                XElement targetElement = LoadAndPatchXElement(input, defaultNamespace, null, null);

                // Instantiate the node that represents the XElement
                System.Type targetType = GetTargetType(targetParentItem, targetParentPropertyName, targetElement.Name.LocalName);
                // The type lookup uses the patched element name, so a namespaceless root has already
                // been moved into defaultNamespace before the name is read.
                IFrameworkItem targetItem = Utility.CreateFrameworkItemInstance(targetParentItem, targetParentItem.BimlFile, targetType, forceDisableIncrementalChangeTracking);

                // Bind the XElement and its descendants
                if (targetElement != null)
                {
                    // The language settings carry the namespace and root type that the element parser
                    // uses for this subtree.
                    LanguageSettings languageSettings = new LanguageSettings(defaultNamespace, rootType);
                    AstParser.ParseElement(targetElement, targetItem, targetParentItem.BimlFile, unboundReferences, languageSettings, false);
                }

                return targetItem;
            }
            finally
            {
                SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
            }
        }

        /// <summary>
        /// Parses input into an existing item instead of creating one. When changeTypes is true and
        /// the item has a parent, the item is first swapped for an instance of the type implied by
        /// the root element name, and parsing goes into the swapped instance. A root item, which
        /// has no parent, always keeps its type. Schema validation applies only when both bimlFile
        /// and schemaSet are supplied.
        /// </summary>
        public static void ParseIntoItem(IFrameworkItem targetItem, BimlFile bimlFile, string input, string defaultNamespace, Type rootType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, bool changeTypes, bool addToHeadOfCollectionByDefault, XmlSchemaSet schemaSet)
        {
            SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
            
            try
            {
                // When validation rejects the text, the loader returns null and nothing is parsed, but
                // the side-effect mode is still set back below.
                XElement targetElement = LoadAndPatchXElement(input, defaultNamespace, bimlFile, schemaSet);
                
                if (targetElement != null)
                {
                    if (changeTypes && targetItem.ParentItem != null)
                    {
                        // The type is looked up under the item's current parent property, so the
                        // replacement lands in the same slot.
                        System.Type targetType = GetTargetType(targetItem.ParentItem, targetItem.BoundXObject.PropertyName, targetElement.Name.LocalName);
                        // No file manager is passed, so no change notification is raised. References
                        // the copy cannot bind go into the same collection that the parse below fills.
                        targetItem = ChangeNodeType(targetItem, targetType, unboundReferences, forceDisableIncrementalChangeTracking, (BimlFileManager)null);
                    }

                    LanguageSettings languageSettings = new LanguageSettings(defaultNamespace, rootType);
                    // The flag travels to the element parser inside the language settings; the parse
                    // in ParseItem uses the default settings instead.
                    languageSettings.AddToHeadOfCollectionByDefault = addToHeadOfCollectionByDefault;
                    
                    AstParser.ParseElement(targetElement, targetItem, bimlFile, unboundReferences, languageSettings, true);
                }
            }
            finally
            {
                SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
            }
        }

        /// <summary>
        /// Returns the root element of input, or null when schema validation rejected it. With a
        /// file and schema, errors go to the file's expansion reporter. Otherwise XElement.Parse is
        /// used and bad XML throws. Line info and whitespace are kept so later diagnostics can
        /// point into the expanded text.
        /// </summary>
        private static XElement LoadAndPatchXElement(string input, string defaultNamespace, BimlFile bimlFile, XmlSchemaSet schemaSet)
        {
            XElement targetElement = null;
            
            if (schemaSet != null && bimlFile != null)
            {    
                // The validator gets the file's name and path for its reports and returns null
                // when the document fails.
                XDocument xmlDocument = BimlFileValidator.Validate(bimlFile.TemplateExpansionValidationReporter, bimlFile.Name, bimlFile.FilePath, input, schemaSet);

                if (xmlDocument != null)
                {
                    targetElement = xmlDocument.Root;
                }
            }
            else
            {
                // SetLineInfo keeps element positions for error reports, and PreserveWhitespace
                // leaves text content exactly as the template produced it.
                targetElement = XElement.Parse(input, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
            }                

            // If the XML is not in a namespace (our code expects element names to be in the default namespace)
            // ...then we need to add the appropriate namespace to each element/attribute when we create Xml nodes
            if (targetElement != null)
            {
                // Every element without a namespace is moved into defaultNamespace. With namespace
                // N, a namespaceless tree A containing B becomes {N}A containing {N}B. Elements
                // already in some namespace are left alone, and an empty defaultNamespace changes
                // nothing.
                foreach (XElement element in targetElement.DescendantsAndSelf())
                {
                    if (!string.IsNullOrEmpty(defaultNamespace) && string.IsNullOrEmpty(element.Name.NamespaceName))
                    {
                        // We do not have to worry about modifying the attribute names - the parsing engine handles that
                        element.Name = XName.Get(element.Name.LocalName, defaultNamespace);
                    }
                }
            }

            return targetElement;
        }

        /// <summary>
        /// Looks up the parent's property by name and asks Utility for the item type that matches
        /// elementName, telling it whether the property holds a collection. The property must exist
        /// on the parent's runtime type.
        /// </summary>
        private static System.Type GetTargetType(IFrameworkItem parentItem, string parentPropertyName, string elementName)
        {
            // The collection test looks at the property's declared type, not its current value, so
            // it gives the same answer when the collection is empty or null.
            bool isAdd = CommonUtility.IsContainerOf(typeof(ICollection<object>), parentItem.GetType().GetProperty(parentPropertyName).PropertyType);
            return Utility.GetFrameworkItemType(parentItem.GetType().GetProperty(parentPropertyName), elementName, isAdd);
        }

        /// <param name="bimlFileManager">
        /// This is an internal parameter that is not to be used from BimlScript to do local merging.
        /// For that case, please use the ChangeNodeType(IFrameworkItem targetItem, Type targetType) overload,
        /// which will make the proper framework call.
        /// 
        /// This parameter is used internally to register a notification so that the incremental parser
        /// recognizes this operation is occurring and lets it set the overall context correct while this
        /// lowering of lower-impact properties occurs.
        /// </param>
        public static IFrameworkItem ChangeNodeType(IFrameworkItem targetItem, System.Type targetType, BimlFileManager bimlFileManager)
        {
            // The property the item is bound under now is used as the destination, so the new-type
            // instance takes the same slot.
            string targetPropertyName = targetItem.BoundXObject.PropertyName;
            return ChangeNodeType(targetItem, targetType, targetPropertyName, bimlFileManager);
        }

        /// <param name="bimlFileManager">
        /// This is an internal parameter that is not to be used from BimlScript to do local merging.
        /// For that case, please use the ChangeNodeType(IFrameworkItem targetItem, Type targetType, string targetPropertyName) overload,
        /// which will make the proper framework call.
        /// 
        /// This parameter is used internally to register a notification so that the incremental parser
        /// recognizes this operation is occurring and lets it set the overall context correct while this
        /// lowering of lower-impact properties occurs.
        /// </param>
        public static IFrameworkItem ChangeNodeType(IFrameworkItem targetItem, System.Type targetType, string targetPropertyName, BimlFileManager bimlFileManager)
        {
            // A private collection catches references that the copy cannot bind. They are resolved
            // against the original item's symbol table before returning, so this overload leaves
            // no pending references for its caller.
            UnboundReferences tempUnboundReferences = new UnboundReferences();
            IFrameworkItem result = ChangeNodeType(targetItem, targetType, tempUnboundReferences, false, targetPropertyName, bimlFileManager);
            tempUnboundReferences.ResolveAll(targetItem.SymbolTableProvider.SymbolTable);
            return result;
        }

        /// <param name="bimlFileManager">
        /// This is an internal parameter that is not to be used from BimlScript to do local merging.
        /// For that case, please use the ChangeNodeType(IFrameworkItem targetItem, Type targetType, string targetPropertyName) overload,
        /// which will make the proper framework call.
        /// 
        /// This parameter is used internally to register a notification so that the incremental parser
        /// recognizes this operation is occurring and lets it set the overall context correct while this
        /// lowering of lower-impact properties occurs.
        /// </param>
        public static IFrameworkItem ChangeNodeType(IFrameworkItem targetItem, System.Type targetType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, BimlFileManager bimlFileManager)
        {
            // Same as the string overload, but the caller supplies the unbound collection and
            // tracking flag, and the pending references are left for the caller to resolve.
            string targetPropertyName = targetItem.BoundXObject.PropertyName;
            return ChangeNodeType(targetItem, targetType, unboundReferences, forceDisableIncrementalChangeTracking, targetPropertyName, bimlFileManager);
        }

        /// <param name="bimlFileManager">
        /// This is an internal parameter that is not to be used from BimlScript to do local merging.
        /// For that case, please use the ChangeNodeType(IFrameworkItem targetItem, Type targetType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, string targetPropertyName) overload,
        /// which will make the proper framework call.
        /// 
        /// This parameter is used internally to register a notification so that the incremental parser
        /// recognizes this operation is occurring and lets it set the overall context correct while this
        /// lowering of lower-impact properties occurs.
        /// </param>
        public static IFrameworkItem ChangeNodeType(IFrameworkItem targetItem, System.Type targetType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, string targetPropertyName, BimlFileManager bimlFileManager)
        {
            // The start and end notifications bracket the whole operation, including the case
            // where the types already match and nothing changes.
            if (bimlFileManager != null)
            {
                bimlFileManager.StartChangeNodeType(targetItem.BimlFile);
            }

            IFrameworkItem result = targetItem;
            System.Type originalType = targetItem.GetType();

            // The comparison is exact. An item that already has targetType is returned unchanged
            // and nothing is rebound, even when targetType is a subclass relation away.
            if (originalType != targetType)
            {
                IFrameworkItem parentItem = targetItem.ParentItem;
                // The replacement is created under the same parent and file but starts empty; its
                // contents come from CopyFrom below.
                result = Utility.CreateFrameworkItemInstance(parentItem, targetItem.BimlFile, targetType, forceDisableIncrementalChangeTracking);

                // With a null property name the new instance is created but neither attached nor
                // filled, and it is returned as it is.
                if (targetPropertyName != null)
                {
                    PropertyInfo targetPropertyInfo = parentItem.GetType().GetProperty(targetPropertyName);
                    System.Type propertyType = targetPropertyInfo.PropertyType;

                    // For a generic property the first generic argument, the element type, is what
                    // the new type must satisfy; a List of T property is checked against T.
                    if (propertyType.IsGenericType)
                    {
                        propertyType = propertyType.GetGenericArguments()[0];
                    }
                    
                    // Incoming references are captured before the swap, while the old item still
                    // sits in the tree and its scoped names still resolve.
                    UnboundReferences rebound = RebindIncomingReferences(targetItem);

                    // The new instance goes into the parent only if the property's element type
                    // accepts it. Otherwise it is still filled and returned, but left detached.
                    if (propertyType.IsAssignableFrom(targetType))
                    {
                        // targetPropertyName is the destination and the old item's bound property
                        // is the source, so the node can move between two properties of the same
                        // parent.
                        InternalReplaceItem(result, targetItem, targetPropertyName, targetItem.BoundXObject.PropertyName);
                    }

                    // Contents are copied from the old item. Any references the copy cannot bind
                    // are queued in unboundReferences.
                    result.CopyFrom(targetItem, unboundReferences);

                    // The captured incoming references are queued again so they bind to the new
                    // item instead of the removed one.
                    PatchReboundItems(result, rebound, unboundReferences);
                }
            }

            if (bimlFileManager != null)
            {
                bimlFileManager.EndChangeNodeType();
            }
            
            return result;
        }
        
        /// <summary>
        /// Swaps oldItem for newItem in the same parent property and redirects references that
        /// pointed at oldItem or its subtree. newItem's contents are not copied from oldItem; only
        /// the Emit flag is carried over. The redirected bindings are appended to
        /// targetUnboundReferences for a later resolve.
        /// </summary>
        public static void ReplaceItem(IFrameworkItem newItem, IFrameworkItem oldItem, UnboundReferences targetUnboundReferences)
        {
            string propertyName = oldItem.BoundXObject.PropertyName;

            // Capture happens before the swap, while oldItem is still in the tree.
            UnboundReferences rebound = RebindIncomingReferences(oldItem);

            InternalReplaceItem(newItem, oldItem, propertyName, propertyName);

            PatchReboundItems(newItem, rebound, targetUnboundReferences);
        }

        /// <summary>
        /// Moves one slot on oldItem's parent from oldPropertyName to newPropertyName. For a
        /// generic, collection-typed property, the old entry is removed, and newItem goes back in
        /// at the same index when both names denote the same collection; otherwise it is appended.
        /// For a single-valued property, the old property is cleared when it differs, and then the
        /// new one is set.
        /// </summary>
        private static void InternalReplaceItem(IFrameworkItem newItem, IFrameworkItem oldItem, string newPropertyName, string oldPropertyName)
        {
            IFrameworkItem parentItem = oldItem.ParentItem;
            
            PropertyInfo newPropertyInfo = parentItem.GetType().GetProperty(newPropertyName);
            PropertyInfo oldPropertyInfo = oldPropertyName == null ? null : parentItem.GetType().GetProperty(oldPropertyName);
            
            System.Type newPropertyType = newPropertyInfo.PropertyType;
            // Only the new property's type decides the branch, so both properties are assumed to
            // share that shape.
            bool isGeneric = newPropertyType.IsGenericType;

            if (isGeneric)
            {
                // A null oldPropertyName, or a value that is not an IList, skips removal and
                // leaves index at -1.
                IList oldPropertyValue = oldPropertyInfo == null ? null : oldPropertyInfo.GetValue(parentItem, null) as IList;
                IList newPropertyValue = newPropertyInfo.GetValue(parentItem, null) as IList;
                
                // Remove the item from the collection that it already exists in
                // The containing object does not need to be a List for this to work
                // It just needs to be something that supports RemoveAt
                int index = -1;
                if (oldPropertyValue != null)
                {
                    // The position is kept so an in-place replacement preserves order. Replacing
                    // the second of three entries puts the new one back at index 1.
                    index = oldPropertyValue.IndexOf(oldItem);
                    oldPropertyValue.RemoveAt(index);
                }
                
                // Add the item to its new collection
                if (newPropertyValue != null)
                {
                    // Parent and binding are set before insertion. The binding holds only the
                    // property name, with no source XML node.
                    newItem.ParentItem = parentItem;
                    newItem.BoundXObject = new XObjectMapping(null, newPropertyName);
                    // The Emit flag is carried from the old item to the new one before the new
                    // item becomes visible in the collection.
                    PatchSpecialProperties(newItem, oldItem);

                    // Reference equality of the two lists means both names denote the same
                    // collection; only then is the saved index meaningful.
                    if (newPropertyValue == oldPropertyValue && index > -1)
                    {
                        newPropertyValue.Insert(index, newItem);
                    }
                    else
                    {
                        newPropertyValue.Add(newItem);
                    }
                }
            }
            else
            {
                // Clear the old item from the parent, since item is not part of a collection
                if (!ReferenceEquals(newPropertyInfo,oldPropertyInfo) && oldPropertyInfo != null)
                {
                    // The old property is cleared only when it is a different property. When both
                    // are the same, the assignment below simply overwrites it.
                    oldPropertyInfo.SetValue(parentItem, null, null);
                }
                
                newPropertyInfo.SetValue(parentItem, newItem, null);
            }
        }
        
        /// <summary>
        /// Turns each captured binding into a placeholder naming the new item. An empty relative
        /// name means the reference pointed at the item's own boundary level, so the full scoped
        /// name is used. Otherwise the relative tail gets the boundary's name as a prefix: boundary
        /// Proj and tail Pkg.Task give Proj.Pkg.Task. Nothing is queued when newItem is not
        /// referenceable.
        /// </summary>
        private static void PatchReboundItems(IFrameworkItem newItem, UnboundReferences rebound, UnboundReferences targetUnboundReferences)
        {
            foreach (var bindingItem in rebound)
            {
                IReferenceableItem refItem = newItem as IReferenceableItem;

                if (refItem != null)
                {
                    string relativeName = bindingItem.XValue;

                    if (string.IsNullOrEmpty(relativeName))
                    {
                        relativeName = refItem.ScopedName;
                    }
                    else
                    {
                        // An item that is itself a scope boundary provides the prefix; otherwise
                        // its enclosing boundary does, and no boundary gives an empty prefix.
                        IScopeBoundary parentBoundary = (refItem as IScopeBoundary) ?? refItem.ScopeBoundary;
                        string parentScopedName = parentBoundary == null ? string.Empty : parentBoundary.ScopedName + ".";
                        relativeName = parentScopedName + relativeName;
                    }

                    // The name travels in the binding's XObject as a throwaway attribute, the same
                    // form that RebindIncomingReferences builds, and the binding joins
                    // targetUnboundReferences for the next resolution pass.
                    bindingItem.XObject = new XAttribute("Placeholder", relativeName);
                    targetUnboundReferences.Add(bindingItem);
                }
            }
        }

        /// <summary>
        /// Walks the ParentItem chain up from baseItem. baseItem counts as its own ancestor, so a
        /// reference made from the item itself gives true.
        /// </summary>
        private static bool IsAncestor(IFrameworkItem baseItem, IFrameworkItem candidateAncestor)
        {
            for (IFrameworkItem iterator = baseItem; iterator != null; iterator = iterator.ParentItem)
            {
                if (ReferenceEquals(iterator, candidateAncestor))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects, as new unbound bindings, every reference from outside item that points at
        /// item itself or its referenceable successors. Each name is stored relative to item's
        /// scope boundary so that PatchReboundItems can re-anchor it under a replacement.
        /// References made from inside item's own subtree are not collected.
        /// </summary>
        public static UnboundReferences RebindIncomingReferences(IFrameworkItem item)
        {
            UnboundReferences unbound = new UnboundReferences();

            IReferenceableItem refItem = item as IReferenceableItem;

            if (refItem != null)
            {
                IScopeBoundary parentBoundary = (refItem as IScopeBoundary) ?? refItem.ScopeBoundary;
                // Without a boundary the prefix is empty, and full scoped names pass through
                // unchanged.
                string parentScopedName = parentBoundary == null ? string.Empty : parentBoundary.ScopedName;
                // The stack is seeded once from the item itself and the defined successors that
                // are referenceable, since the walk leaves out its start, and is never refilled,
                // so it is drained exactly once with no recursion.
                Stack<IReferenceableItem> stack = new Stack<IReferenceableItem>(refItem.AllDefinedSuccessors().OfType<IReferenceableItem>());
                stack.Push(refItem);

                while (stack.Count > 0)
                {
                    refItem = stack.Pop();

                    // Each reference records the referencing item, its property name, and whether
                    // and where in a collection it sits; these rebuild a binding that writes back
                    // to the same place.
                    foreach (FrameworkItemReference refer in refItem.References)
                    {
                        string answer = refer.ReferencedItem.ScopedName;

                        // Strips the boundary prefix and a following dot: with boundary Proj,
                        // Proj.Pkg.Task becomes Pkg.Task, while Proj itself becomes an empty
                        // string, which PatchReboundItems treats as the item's own full name.
                        if (answer.StartsWith(parentScopedName, StringComparison.Ordinal))
                        {
                            answer = answer.Substring(parentScopedName.Length);

                            if (answer.StartsWith(".", StringComparison.Ordinal))
                            {
                                answer = answer.Substring(1);
                            }
                        }

                        // Referencing items inside item's subtree are skipped; only outside
                        // referrers get bindings.
                        if (!IsAncestor(refer.ReferencingItem, item))
                        {
                            // The binding targets the referencing item's property through
                            // reflection, and the placeholder attribute carries the relative name
                            // text.
                            BindingItem newBinding = new BindingItem(refer.ReferencingItem.GetType().GetProperty(refer.PropertyName),
                                                                     refer.IsCollection, refer.CollectionIndex, false,
                                                                     new XAttribute("Placeholder", answer),
                                                                     refer.ReferencingItem, null, false, 0);

                            unbound.Add(newBinding);
                        }
                    }
                }
            }

            return unbound;
        }

        // List of properties that need to be copied from a node being replaced
        // after rebinding, but need to be done outside of the 
        // normal rebinding flow
        private static void PatchSpecialProperties(IFrameworkItem newItem, IFrameworkItem oldItem)
        {
            // Emit flows from the old item to the new one. Nothing happens unless both items are
            // emittable.
            IEmittableAstNode newEmittable = newItem as IEmittableAstNode;
            IEmittableAstNode oldEmittable = oldItem as IEmittableAstNode;

            if (newEmittable != null && oldEmittable != null)
            {
                newEmittable.Emit = oldEmittable.Emit;
            }
        }

        /// <summary>
        /// Convenience overload with no reporter, extra references or imports.
        /// </summary>
        public static TemplatingResults GetExpandedTemplate(string templateCode, string templateFileName, object targetItem, object rootItem, Dictionary<string, object> providedProperties)
        {
            return GetExpandedTemplate(null, templateCode, templateFileName, targetItem, rootItem, null, null, providedProperties);
        }

        /// <summary>
        /// Compiles templateCode with the same host setup as CallBimlScriptWithContent but does not
        /// run it; the caller gets the TemplatingResults. Text with no "&lt;#" marker is not
        /// treated as a template and yields null. A parser failure becomes a result with a single
        /// error at the parser's position instead of an exception.
        /// </summary>
        public static TemplatingResults GetExpandedTemplate(ValidationReporter validationReporter, string templateCode, string templateFileName, object targetItem, object rootItem, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports, Dictionary<string, object> providedProperties)
        {
            // Parse the template code to avoid a hard dependency on the TemplateEngine binary's compiled using the current code base version
            try
            {
                // Plain text without code blocks skips the host entirely, so rootItem and
                // targetItem are used only when the marker is present.
                if (templateCode.Contains("<#"))
                {
                    LoweringTemplateHost templateHost = new LoweringTemplateHost { RootItemType = rootItem.GetType(), TargetItemType = targetItem.GetType(), RootItemPropertyName = "RootNode", TargetItemPropertyName = "TargetNode", ValidationReporter = validationReporter };

                    templateHost.AddStandardAssemblyReference(typeof(IFrameworkItem).Assembly.Location);
                    templateHost.AddStandardAssemblyReference(targetItem.GetType().Assembly.Location);

                    if (standardAssemblyReferences != null)
                    {
                        foreach (string standardAssemblyReference in standardAssemblyReferences)
                        {
                            templateHost.AddStandardAssemblyReference(standardAssemblyReference);
                        }
                    }

                    if (standardImports != null)
                    {
                        foreach (string standardImport in standardImports)
                        {
                            templateHost.AddStandardImport(standardImport);
                        }
                    }

                    templateHost.RootItem = rootItem;
                    templateHost.TargetItem = targetItem;

                    // Properties are passed by name here and are not checked against the
                    // template's property directives, unlike the positional matching in
                    // CallBimlScriptWithContent.
                    if (providedProperties != null)
                    {
                        foreach (KeyValuePair<string, object> property in providedProperties)
                        {
                            templateHost.ProvidedProperties.Add(property.Key, property.Value);
                        }
                    }

                    return templateHost.ProcessTemplate(templateCode, templateFileName);
                }
            }
            catch (Ixvatro.Utility.TextTemplating.Engine.Tokens.ParserException exception)
            {
                // The result holds one error with error number "NA", so callers can check Errors
                // the same way for parse and compile failures.
                TemplatingResults results = new TemplatingResults();
                results.Errors.Add(new CompilerError(templateFileName, exception.Location.Line, exception.Location.Column, "NA", exception.Message));
                return results;
            }

            return null;
        }

        /// <summary>
        /// Works in two phases. First, every file with a template is compiled, and its diagnostics
        /// go to that file's own expansion reporter. Then the error-free results run tier by tier
        /// in ascending Tier order, and each output is applied to rootItem through ApplyTemplate
        /// with the mode from the template's settings. Order within one tier comes from a HashSet
        /// and is not defined. Finally each templated file's reporter is copied into
        /// validationReporter, which must be non-null when any file has a template.
        /// </summary>
        public static void ApplyAllTemplates(IEnumerable<BimlFile> bimlFiles, System.Type rootItemType, IRootItem rootItem, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports, ValidationReporter validationReporter, string defaultXmlNamespace, UnboundReferences unboundReferences, Dictionary<BimlFile, BimlFileIncrementalParserContext> bimlFileIncrementalParserContexts, XmlSchemaSet schemaSet)
        {
            // Maps each compiled result back to the file it came from, for use in the run phase.
            Dictionary<TemplatingResults, BimlFile> results = new Dictionary<TemplatingResults, BimlFile>();
            // SortedList keeps tiers ordered by key, so tier 0 runs before tier 1 whatever the
            // file order.
            SortedList<int, HashSet<TemplatingResults>> resultsInExecutionOrder = new SortedList<int, HashSet<TemplatingResults>>();
            
            // For logging purposes, determine how many things need to run
            int opCount = (2 * bimlFiles.Count(item => item.HasTemplate)) - 1;
            
            // Evaluate all templates
            foreach (BimlFile bimlFile in bimlFiles)
            {
                if (bimlFile.HasTemplate)
                {
                    try
                    {
                        // opCount starts at 2n-1 for n templated files and drops by one after each
                        // compile and each run; three files count from 5 down. Failed compiles
                        // still decrement. The value is only passed to the progress events.
                        BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.StartBimlScriptExpansion, bimlFile, opCount, false, "items");
                        
                        // Root and target are both the root item, so RootNode and TargetNode refer
                        // to the same object inside these templates.
                        LoweringTemplateHost templateHost = new LoweringTemplateHost { RootItemType = rootItemType, TargetItemType = rootItemType, RootItemPropertyName = "RootNode", TargetItemPropertyName = "TargetNode", ValidationReporter = validationReporter };

                        templateHost.AddStandardAssemblyReference(typeof(IFrameworkItem).Assembly.Location);
                        templateHost.AddStandardAssemblyReference(rootItemType.Assembly.Location);

                        templateHost.RootItem = rootItem;
                        templateHost.TargetItem = rootItem;

                        if (standardAssemblyReferences != null)
                        {
                            foreach (string standardAssemblyReference in standardAssemblyReferences)
                            {
                                templateHost.AddStandardAssemblyReference(standardAssemblyReference);
                            }
                        }

                        if (standardImports != null)
                        {
                            foreach (string standardImport in standardImports)
                            {
                                templateHost.AddStandardImport(standardImport);
                            }
                        }

                        // This only compiles. No template code runs until the second phase, so
                        // every file is compiled before any output alters the tree.
                        TemplatingResults templatingResults = templateHost.ProcessTemplate(bimlFile.Text, bimlFile.FilePath);

                        // Propagate any errors that were generated by the compilation of the template
                        foreach (CompilerError compilerError in templatingResults.Errors)
                        {
                            // All diagnostics, warnings included, go to the file's own reporter;
                            // only error-free results are kept for running.
                            bimlFile.TemplateExpansionValidationReporter.Report(new ValidationItem(compilerError));
                        }

                        if (!templatingResults.Errors.HasErrors)
                        {
                            results[templatingResults] = bimlFile;

                            // The tier is read from the template's settings after processing.
                            if (!resultsInExecutionOrder.ContainsKey(templateHost.TemplateSettings.Tier))
                            {
                                resultsInExecutionOrder.Add(templateHost.TemplateSettings.Tier, new HashSet<TemplatingResults>());
                            }

                            resultsInExecutionOrder[templateHost.TemplateSettings.Tier].Add(templatingResults);
                        }
                    }
                    catch (Exception exception)
                    {
                        // The position comes from the exception's top stack frame; when no file
                        // information is available the line and column are zero.
                        StackTrace stackTrace = new StackTrace(exception, true);
                        StackFrame stackFrame = stackTrace.GetFrame(0);

                        int lineNumber = stackFrame.GetFileLineNumber();
                        int columnNumber = stackFrame.GetFileColumnNumber();

                        string message = string.Format(CultureInfo.InvariantCulture, "An exception was generated while compiling the script code: {0}", exception.Message);
                        bimlFile.TemplateExpansionValidationReporter.Report(bimlFile.FilePath, bimlFile.FilePath, lineNumber, columnNumber, Severity.Error, exception, message, string.Empty);
                        // The finally block still raises the end event and decrements the counter.
                        continue;
                    }
                    finally
                    {
                        BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.EndBimlScriptExpansion, bimlFile, opCount, false, "items");
                        opCount--;
                    }
                }
            }

            // Run all of the generated templates
            foreach (KeyValuePair<int, HashSet<TemplatingResults>> resultsInExecutionTier in resultsInExecutionOrder)
            {
                foreach (TemplatingResults value in resultsInExecutionTier.Value)
                {
                    // The map lookup finds the file that produced this compiled result.
                    BimlFile bimlFile = results[value];

                    // Dependencies are recorded from the parsed template before running, so
                    // includes and dependencies are tracked even if running then fails.
                    if (bimlFileIncrementalParserContexts != null)
                    {
                        UpdateIncrementalParserContext(bimlFiles, bimlFile, value.ParsedTemplate, bimlFileIncrementalParserContexts);
                    }

                    try
                    {
                        BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.StartCompile, bimlFile, opCount, false, "items");

                        // The file is marked parseable before running and set to false only when
                        // running or applying throws.
                        bimlFile.IsParseable = true;
                        string expandedTemplateText = value.CompiledTemplate.Run();
                        // rootItem is both the root and the local target, so local merge modes act
                        // on the root itself. Incremental tracking is not forced off.
                        Transformer.ApplyTemplate(bimlFile, expandedTemplateText, value.CompiledTemplate.Settings.MergeMode, value.CompiledTemplate.Settings.AddToHeadOfCollections, rootItem, rootItem, defaultXmlNamespace, rootItemType, false, unboundReferences, schemaSet);
                    }
                    catch (Exception exception)
                    {
                        StackTrace stackTrace = new StackTrace(exception, true);
                        StackFrame stackFrame = stackTrace.GetFrame(0);

                        int lineNumber = stackFrame.GetFileLineNumber();
                        int columnNumber = stackFrame.GetFileColumnNumber();

                        // The message adds the host's template-adjusted stack trace after the
                        // exception text.
                        string message = string.Format(CultureInfo.InvariantCulture, "An exception was generated while running the script code: {0}\r\n{1}", exception.Message, DefaultTemplateHost.GetTemplateAdjustedStackTrace(exception));
                        bimlFile.TemplateExpansionValidationReporter.Report(bimlFile.FilePath, bimlFile.FilePath, lineNumber, columnNumber, Severity.Error, exception, message, string.Empty);
                        bimlFile.IsParseable = false;
                        continue;
                    }
                    finally
                    {
                        BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.EndCompile, bimlFile, opCount, false, "items");
                        opCount--;
                    }
                }
            }
            
            // Runs after both phases, so each file's reporter holds its compile and run
            // diagnostics together.
            foreach (BimlFile bimlFile in bimlFiles.Where(item => item.HasTemplate))
            {
                validationReporter.Report(bimlFile.TemplateExpansionValidationReporter);
            }
        }

        /// <summary>
        /// Rebuilds bimlFile's list of files it references from the include and dependency
        /// directives of its parsed template, and keeps the reverse lists on those files in step.
        /// Paths are resolved from the file's folder and passed through Path.GetFullPath so they
        /// compare as exact strings with the FilePath of loaded files. Every loaded file reached
        /// here must have an entry in the context dictionary, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static void UpdateIncrementalParserContext(IEnumerable<BimlFile> bimlFiles, BimlFile bimlFile, Ixvatro.Utility.TextTemplating.Engine.Parsed.ParsedTemplate parsedTemplate, Dictionary<BimlFile, BimlFileIncrementalParserContext> bimlFileIncrementalParserContexts)
        {
            // Remove references to the previously referenced files
            // Inform the previously referenced files that they can forget about
            // that we depend on them (this is a bi-directional depenency tracking system)
            foreach (string oldReferencedBimlFilePath in bimlFileIncrementalParserContexts[bimlFile].ReferencedBimlFiles)
            {
                // A previously referenced path that matches no loaded file is skipped.
                BimlFile oldReferencedBimlFile = bimlFiles.FirstOrDefault(file => file.FilePath == oldReferencedBimlFilePath);
                
                if (oldReferencedBimlFile != null)
                {
                    bimlFileIncrementalParserContexts[oldReferencedBimlFile].ReferencingBimlFiles.Remove(bimlFile.FilePath);
                }
            }
            
            // Cleared only after the reverse links are dropped, because the loop above reads this
            // same list.
            bimlFileIncrementalParserContexts[bimlFile].ReferencedBimlFiles.Clear();

            // track BimlScript include dependencies
            foreach (Directive includeDirective in parsedTemplate.Directives.Where(item => item.Name == "include"))
            {
                string fileName = includeDirective.Attributes["file"];
                // Lookup failures are reported to the file's expansion reporter.
                string referencedPath = Path.GetFullPath(PathResolver.GetAmbiguousFilePath("Background Biml compiler", Path.GetDirectoryName(bimlFile.FilePath), Assembly.GetExecutingAssembly(), fileName, bimlFile.TemplateExpansionValidationReporter));

                BimlFile relativelyReferencedBimlFile = bimlFiles.FirstOrDefault(file => file.FilePath == referencedPath);

                // The path is recorded even when no loaded file has it; only the reverse link
                // needs a match.
                bimlFileIncrementalParserContexts[bimlFile].ReferencedBimlFiles.Add(referencedPath);

                if (relativelyReferencedBimlFile != null)
                {
                    bimlFileIncrementalParserContexts[relativelyReferencedBimlFile].ReferencingBimlFiles.Add(bimlFile.FilePath);
                }
            }

            // track BimlScript dependency directives
            foreach (Directive dependencyDirective in parsedTemplate.Directives.Where(item => item.Name == "dependency"))
            {
                // Dependency directives are handled exactly like includes, with a file attribute
                // resolved the same way.
                string fileName = dependencyDirective.Attributes["file"];
                string referencedPath = Path.GetFullPath(PathResolver.GetAmbiguousFilePath("Background Biml compiler", Path.GetDirectoryName(bimlFile.FilePath), Assembly.GetExecutingAssembly(), fileName, bimlFile.TemplateExpansionValidationReporter));

                BimlFile relativelyReferencedBimlFile = bimlFiles.FirstOrDefault(file => file.FilePath == referencedPath);

                bimlFileIncrementalParserContexts[bimlFile].ReferencedBimlFiles.Add(referencedPath);

                if (relativelyReferencedBimlFile != null)
                {
                    bimlFileIncrementalParserContexts[relativelyReferencedBimlFile].ReferencingBimlFiles.Add(bimlFile.FilePath);
                }
            }
        }

        /// <summary>
        /// Empty or whitespace-only output is ignored. Merge and Add act on rootItem, and the three
        /// local modes act on frameworkItem. LocalMerge and LocalReplaceWithMerge differ only in
        /// whether the node's type may change to match the output's root element. Any other mode
        /// value throws.
        /// </summary>
        public static void ApplyTemplate(BimlFile bimlFile, string expandedTemplateText, MergeMode mergeMode, bool addToHeadOfCollections, IRootItem rootItem, IFrameworkItem frameworkItem, string defaultXmlNamespace, System.Type rootItemType, bool forceDisableIncrementalChangeTracking, UnboundReferences targetUnboundReferences, XmlSchemaSet schemaSet)
        {
            if (!expandedTemplateText.IsNullOrWhiteSpace())
            {
                switch (mergeMode)
                {
                    case MergeMode.Merge:
                        // Root merge parses into a separate new root and merges it in, with schema
                        // validation.
                        ApplyRootMerge(bimlFile, rootItem, expandedTemplateText, defaultXmlNamespace, rootItemType, forceDisableIncrementalChangeTracking, targetUnboundReferences, schemaSet);
                        break;

                    case MergeMode.Add:
                        ApplyRootAdd(bimlFile, rootItem, expandedTemplateText, defaultXmlNamespace, rootItemType, forceDisableIncrementalChangeTracking, targetUnboundReferences, schemaSet);
                        break;

                    case MergeMode.LocalMerge:
                        // Local modes pass no schema, so their output is parsed without
                        // validation.
                        ApplyLocalMerge(frameworkItem, expandedTemplateText, defaultXmlNamespace, rootItemType, forceDisableIncrementalChangeTracking, false, addToHeadOfCollections, targetUnboundReferences);
                        break;

                    case MergeMode.LocalReplaceWithMerge:
                        ApplyLocalMerge(frameworkItem, expandedTemplateText, defaultXmlNamespace, rootItemType, forceDisableIncrementalChangeTracking, true, addToHeadOfCollections, targetUnboundReferences);
                        break;

                    case MergeMode.LocalReplace:
                        ApplyLocalReplace(frameworkItem, expandedTemplateText, defaultXmlNamespace, rootItemType, forceDisableIncrementalChangeTracking, targetUnboundReferences);
                        break;

                    default:
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unsupported Merge Mode: {0}", mergeMode));
                }
            }
        }

        /// <summary>
        /// Parses the output directly into the existing root, without type changes and without
        /// putting children at the head of collections. It then resolves what it can against the
        /// root's symbol table and hands the rest to MergeBindings.
        /// </summary>
        static void ApplyRootAdd(BimlFile bimlFile, IRootItem oldRootItem, string expandedTemplateText, string defaultXmlNamespace, System.Type rootItemType, bool forceDisableIncrementalChangeTracking, UnboundReferences targetUnboundReferences, XmlSchemaSet schemaSet)
        {
            // Setup a container to store incoming unbound references
            UnboundReferences newUnboundReferences = new UnboundReferences();

            // A null file is replaced by an in-memory placeholder file, so parsing always has a
            // file to attach items to.
            if (bimlFile == null)
            {
                bimlFile = new BimlFile(XmlIRDocumentType.Source, "Unknown", false, false);
                bimlFile.IsInMemoryOnly = true;
            }

            // This function may be called in the context of a Resolve*Biml operation
            // In that case, the existing Root node will be immutable, which is why it is necessary
            // to disable this behavior before proceeding.
            bool originalOverrideValue = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            // The previous value is saved first so it can be put back after the work.
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;

            // We still need to parse this element tree to get it loaded into the current root node
            ParseIntoItem(oldRootItem, bimlFile, expandedTemplateText, defaultXmlNamespace, rootItemType, newUnboundReferences, forceDisableIncrementalChangeTracking, false, false, schemaSet);

            // Resolve all references that can be satisfied without messing up any supporting logic in the incremental parser
            newUnboundReferences.ResolveHighPriority(oldRootItem.SymbolTable);
            
            // References still unresolved are merged into targetUnboundReferences, to be retried
            // by the caller.
            BimlFileManager.MergeBindings(null, oldRootItem.SymbolTable, newUnboundReferences, targetUnboundReferences, true);

            // Return the mutability state of the FrameworkItems to the way it was passed in
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = originalOverrideValue;
        }

        /// <summary>
        /// Parses the output into a separate new root, validated against the schema with errors
        /// going to the file's expansion reporter, and then merges that root into the existing one.
        /// bimlFile must be non-null here, unlike in ApplyRootAdd.
        /// </summary>
        static void ApplyRootMerge(BimlFile bimlFile, IRootItem oldRootItem, string expandedTemplateText, string defaultXmlNamespace, System.Type rootItemType, bool forceDisableIncrementalChangeTracking, UnboundReferences targetUnboundReferences, XmlSchemaSet schemaSet)
        {
            // Setup a container to store incoming unbound references
            UnboundReferences newUnboundReferences = new UnboundReferences();
            
            // This function may be called in the context of a Resolve*Biml operation
            // In that case, the existing Root node will be immutable, which is why it is necessary
            // to disable this behavior before proceeding.
            bool originalOverrideValue = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
            
            // The override is on only around this parse.
            IRootItem newRootItem = Transformer.ParseRoot(bimlFile, expandedTemplateText, defaultXmlNamespace, rootItemType, newUnboundReferences, forceDisableIncrementalChangeTracking, schemaSet, bimlFile.TemplateExpansionValidationReporter);

            // Return the mutability state of the FrameworkItems to the way it was passed in
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = originalOverrideValue;

            // Resolve all references that can be satisfied without messing up any supporting logic in the incremental parser
            newUnboundReferences.ResolveHighPriority(oldRootItem.SymbolTable);

            // At the root node, this is really not a merge operation, since just about everything is a single property or a collection that should get replaced completely.
            oldRootItem.MergeFrom(newRootItem, newUnboundReferences, true);

            // Merge the binding results into the left over unbound references so that all references that couldn't be solved will left for the next pass through the loop
            BimlFileManager.MergeBindings(null, oldRootItem.SymbolTable, newUnboundReferences, targetUnboundReferences, true);
        }
        
        /// <summary>
        /// Parses the output into targetItem within its own file, without schema validation,
        /// optionally changing its type first. References are resolved against the symbol table
        /// reached through the target's SymbolTableProvider.
        /// </summary>
        static void ApplyLocalMerge(IFrameworkItem targetItem, string templateContent, string defaultXmlNamespace, System.Type rootItemType, bool forceDisableIncrementalChangeTracking, bool changeTypes, bool addToHeadOfCollectionByDefault, UnboundReferences targetUnboundReferences)
        {
            // Setup a container to store incoming unbound references
            UnboundReferences newUnboundReferences = new UnboundReferences();

            // When changeTypes swaps the node, the caller's targetItem still names the old
            // instance, and the symbol-table lookups below use that instance.
            ParseIntoItem(targetItem, targetItem.BimlFile, templateContent, defaultXmlNamespace, rootItemType, newUnboundReferences, forceDisableIncrementalChangeTracking, changeTypes, addToHeadOfCollectionByDefault, null);

            // Resolve all references that can be satisfied without messing up any supporting logic in the incremental parser
            newUnboundReferences.ResolveHighPriority(targetItem.SymbolTableProvider.SymbolTable);

            // Merge the binding results into the left over unbound references so that all references that couldn't be solved will left for the next pass through the loop
            BimlFileManager.MergeBindings(null, targetItem.SymbolTableProvider.SymbolTable, newUnboundReferences, targetUnboundReferences, true);
        }
        
        /// <summary>
        /// Builds a new item from the output and puts it in place of targetItem, queuing again the
        /// references that pointed at the old node and its subtree. Nothing from targetItem's
        /// content survives except the Emit flag.
        /// </summary>
        static void ApplyLocalReplace(IFrameworkItem targetItem, string templateContent, string defaultXmlNamespace, System.Type rootItemType, bool forceDisableIncrementalChangeTracking, UnboundReferences targetUnboundReferences)
        {
            // Setup a container to store incoming unbound references
            UnboundReferences newUnboundReferences = new UnboundReferences();

            // The new item is parsed detached, using targetItem's parent and property only to pick
            // its type.
            IFrameworkItem newItem = ParseItem(targetItem, templateContent, defaultXmlNamespace, rootItemType, newUnboundReferences, forceDisableIncrementalChangeTracking);
            // The rebound references go into the same new collection, so the resolve below covers
            // them too.
            Transformer.ReplaceItem(newItem, targetItem, newUnboundReferences);

            // Resolve all references that can be satisfied without messing up any supporting logic in the incremental parser
            newUnboundReferences.ResolveHighPriority(targetItem.SymbolTableProvider.SymbolTable);

            // Merge the binding results into the left over unbound references so that all references that couldn't be solved will left for the next pass through the loop
            BimlFileManager.MergeBindings(null, targetItem.SymbolTableProvider.SymbolTable, newUnboundReferences, targetUnboundReferences, false);
        }
    }
}
