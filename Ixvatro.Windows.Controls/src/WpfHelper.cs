/*
 * Static helpers for hit testing under the mouse, walking the visual tree up and down,
 * auto-scrolling during a drag, loading XAML resources and printing dependency-property details to
 * the console. The hit-test methods chain GetMousePosition, GetHitTestResult and
 * GetVisualTreeAncestor, so whether something counts as under the mouse depends on the topmost
 * visual hit and its ancestors. ScrollOnDragOver relies on GetVisualChild to find the scroller to
 * move. All resource lookups go through FindResource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls
{
    public static class WpfHelper
    {
        /// <summary>
        /// Delegates to NativeMethods; a source that is not a Visual is passed on as null.
        /// </summary>
        public static Point? GetMousePosition(object source)
        {
            return NativeMethods.GetMousePosition(source as Visual);
        }

        /// <summary>
        /// Returns null when there is no visual, no mouse position or nothing under the pointer;
        /// otherwise it returns the topmost hit, with the position taken relative to the given
        /// visual.
        /// </summary>
        private static HitTestResult GetHitTestResult(Visual visual)
        {
            HitTestResult result = null;

            if (visual != null)
            {
                var position = GetMousePosition(visual);

                if (position != null)
                {
                    result = VisualTreeHelper.HitTest(visual, position.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// True when the topmost visual under the mouse has an ancestor of type TAncestor anywhere
        /// above it. The hit visual itself is not tested, because the ancestor search starts at its
        /// parent.
        /// </summary>
        public static bool IsMouseOverVisual<TAncestor>(Visual visual) where TAncestor : DependencyObject
        {
            if (visual != null)
            {
                var result = GetHitTestResult(visual);

                if (result != null)
                {
                    return GetVisualTreeAncestor<TAncestor>(result.VisualHit) != null;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the nearest TAncestor above the hit visual is the given visual itself.
        /// Example: with one TreeViewItem nested in another, hovering the inner header makes the
        /// inner item the nearest, so the call for the outer item returns false.
        /// </summary>
        public static bool IsFirstHitVisual<TAncestor>(Visual visual) where TAncestor : DependencyObject
        {
            if (visual != null)
            {
                var result = GetHitTestResult(visual);

                if (result != null)
                {       
                    return GetVisualTreeAncestor<TAncestor>(result.VisualHit) == visual;                    
                }
            }

            return false;
        }
        
        /// <summary>
        /// mousePosition must be relative to element. Within 10 pixels of an edge, the view scrolls
        /// one line that way: for a 200-pixel-high element, Y = 195 exceeds 190 and scrolls down.
        /// Near a corner, both directions fire. Only the first ScrollViewer found depth-first is
        /// moved.
        /// </summary>
        public static void ScrollOnDragOver(UIElement element, Point mousePosition)
        {
            var scrollViewer = GetVisualChild<ScrollViewer>(element);
            if (scrollViewer != null)
            {
                if (mousePosition.Y < 10) scrollViewer.LineUp();
                if (mousePosition.Y > element.RenderSize.Height - 10) scrollViewer.LineDown();
                if (mousePosition.X < 10) scrollViewer.LineLeft();
                if (mousePosition.X > element.RenderSize.Width - 10) scrollViewer.LineRight();
            }
        }

        /// <summary>
        /// Matches the HitTestResultCallback signature; returning Continue lets hit testing visit
        /// every hit rather than stop at the first.
        /// </summary>
        public static HitTestResultBehavior HitTestResult(HitTestResult result)
        {
            return HitTestResultBehavior.Continue;
        }

        ///<summary>
        /// Looks for an ancestor of an element by type
        ///</summary>
        public static TAncestor GetVisualTreeAncestor<TAncestor>(DependencyObject startElement) where TAncestor : DependencyObject
        {
            // The walk starts from the parent, so startElement itself is never returned. When a
            // node has no visual parent, as at the root of popup content, the walk continues
            // through the logical Parent. It ends at the first TAncestor, or returns null when the
            // chain runs out.
            if (startElement != null)
            {
                var parent = VisualTreeHelper.GetParent(startElement);
                while (!(parent is TAncestor || parent == null))
                {
                    var visualParent = VisualTreeHelper.GetParent(parent);

                    if (visualParent == null)
                    {
                        var frameworkElement = parent as FrameworkElement;
                        if (frameworkElement != null)
                        {
                            parent = frameworkElement.Parent;
                        }
                        else
                        {
                            parent = null;
                        }
                    }
                    else
                    {
                        parent = visualParent;
                    }
                }

                return (TAncestor) parent;
            }
            
            return null;
        }

        /// <summary>
        /// Depth-first and pre-order: each match is added before the matches inside it, and nested
        /// matches are all kept. startElement itself is excluded, and a tree with no matches gives
        /// an empty list.
        /// </summary>
        public static IList<TDescendant> GetVisualTreeDescendants<TDescendant>(DependencyObject startElement) where TDescendant : DependencyObject
        {
            var descendants = new List<TDescendant>();
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(startElement); i++)
            {
                var child = VisualTreeHelper.GetChild(startElement, i);
                if (child != null)
                {
                    var descendant = child as TDescendant;

                    if (descendant != null)
                    {
                        descendants.Add(descendant);
                    }

                    descendants.AddRange(GetVisualTreeDescendants<TDescendant>(child));
                }
            }
            
            return descendants;
        }
        /// <summary>
        /// Looks for a child control within a parent by type
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            // Searches all descendants, not just direct children, and keeps the first match in
            // depth-first order; it returns null when nothing matches.
            T child = default(T);

            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < numVisuals; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// This helper method dumps the list of dependency property legitimately 
        /// belonging to a component type and their hash values to the 
        /// console stream.  This is a DEBUGGING AID ONLY.
        /// </summary>
        /// <param name="componentType">
        /// The component type to get the dependency properties for.
        /// </param>
        public static void PrintDependencyPropertyList(Type componentType)
        {
            Console.WriteLine("DependencyProperty List for Type: " + componentType);

            Type ownerType = componentType;
            var attributes = new Attribute[1];
            // PropertyFilterOptions.All asks for every property. FromProperty returns null for
            // plain CLR properties, so only dependency properties are printed.
            attributes[0] = new PropertyFilterAttribute(PropertyFilterOptions.All);

            PropertyDescriptorCollection properties =
                TypeDescriptor.GetProperties(ownerType, attributes);

            foreach (PropertyDescriptor property in properties)
            {
                DependencyPropertyDescriptor dpd =
                            DependencyPropertyDescriptor.FromProperty(property);

                if (dpd != null && dpd.DependencyProperty != null)
                {
                    Console.WriteLine("dp name = " + dpd.DependencyProperty.Name + ", index = " + dpd.DependencyProperty.GlobalIndex);
                }
            }
        }


        /// <summary>
        /// This helper method dumps the dependency property information belonging to
        /// a component type and the hash value that matches a specified global index
        /// to the console stream.  This is a DEBUGGING AID ONLY.
        /// </summary>
        /// <param name="globalIndex">DP global index to look for.</param>
        public static void PrintDependencyProperty(int globalIndex)
        {
            var foundDp = false;
            // Only assemblies referenced by the assembly holding this helper are scanned, not that
            // assembly itself.
            var referencedAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();

            foreach (var assemblyName in referencedAssemblies)
            {
                var assembly = Assembly.Load(assemblyName);
                foreach (var type in assembly.GetTypes())
                {
                    // FlattenHierarchy also returns public and protected static fields inherited
                    // from base types, so one property can print once per derived type, each time
                    // under that type's name.
                    foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
                    {
                        if (field.FieldType == typeof(DependencyProperty))
                        {
                            try
                            {
                                var dp = (DependencyProperty)field.GetValue(null);

                                if (dp != null && dp.GlobalIndex == globalIndex)
                                {
                                    Console.WriteLine("type name = " + type.FullName + ", dp name = " + dp.Name + ", index = " + dp.GlobalIndex);
                                    foundDp = true;
                                }
                            }
                            catch (System.InvalidOperationException)
                            {

                                // There are some exceptions, just go to the next one
                            }
                        }
                    }
                }
            }

            if (!foundDp)
            {
                Console.WriteLine("A dependency property with GlobalIndex of " + globalIndex + " could not be found.");
            }
        }

        /// <summary>
        /// Matches the exact type or a class derived from it. Interfaces never match, because
        /// IsSubclassOf ignores implemented interfaces. A null sender throws.
        /// </summary>
        public static bool IsObjectEqualOrSubclassOf(object sender, Type type)
        {
            return (sender.GetType().Equals(type) || sender.GetType().IsSubclassOf(type));
        }

        /// <summary>
        /// Loads a new ResourceDictionary from a relative pack path on every call and returns the
        /// entry for the key, or null when the key is absent.
        /// </summary>
        public static object FindResource(string xamlPath, object resourceKey)
        {
            return new ResourceDictionary {Source = new Uri(xamlPath, UriKind.Relative)}[resourceKey];
        }

        /// <summary>
        /// Fixed-path shortcuts into FindResource.
        /// </summary>
        public static object FindGenericThemeResource(object resourceKey)
        {
            return FindResource(@"WpfControls;component/Themes/Generic.xaml", resourceKey);
        } 

        

        public static object FindPaperBlueResource(object resourceKey)
        {
            return FindResource("WpfControls;component/Paper Blue Static.xaml", resourceKey);            
        }
        
    }
}
