/*
 * Keeps a ListBox's selection and a bound IList in step in both directions through the
 * SelectedItemsSource attached property. Setting the property detaches the selection handler. Once
 * the ListBox is initialized, it reattaches the handler and rebuilds the selection from the list.
 * Changes the user makes to the selection are copied into the list and pushed back through any
 * binding. The IsResynching flag stops the rebuild itself from echoing back into the list. Items
 * are matched with Equals, or by the value of the property named in CompareMemberName when one is
 * set.
 */
namespace Ixvatro.Windows.Controls.ControlExtensions
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using Ixvatro.Utility;

    /// <summary>
    /// Adds support for binding to the SelectedItems property on the ListBox.
    /// </summary>
    public static class ListBoxExtension
    {
        /// <summary>
        /// The bound list of selected items. Its change callback is what starts and stops
        /// synchronization, and it rejects any target that is not a ListBox.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsSourceProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItemsSource",
                typeof(IList),
                typeof(ListBoxExtension),
                new PropertyMetadata(null, OnSelectedItemsSourceChanged));

        /// <summary>
        /// Name of a property read by reflection from both objects when matching items. The empty
        /// default means items are compared with Equals instead.
        /// </summary>
        public static readonly DependencyProperty CompareMemberNameProperty =
            DependencyProperty.RegisterAttached(
                "CompareMemberName",
                typeof(string),
                typeof(ListBoxExtension),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Read-only flag set for the duration of ResynchList, so that the SelectionChanged events
        /// it causes are ignored rather than written back into the source list.
        /// </summary>
        private static readonly DependencyPropertyKey IsResynchingPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "IsResynching",
                typeof(bool),
                typeof(ListBoxExtension),
                new PropertyMetadata(false));

        /// <summary>
        /// Gets the selected items source.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Returns the selected items source for the list.</returns>
        public static IList GetSelectedItemsSource(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (IList)element.GetValue(SelectedItemsSourceProperty);
        }

        /// <summary>
        /// Sets the selected items source.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetSelectedItemsSource(DependencyObject element, IList value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(SelectedItemsSourceProperty, value);
        }

        /// <summary>
        /// Gets the compare member name which is used to compare equality between the selected items
        /// and the items source items.
        /// </summary>
        /// <param name="element">The element whose compare member names is to be retrieved.</param>
        /// <returns>Returns the CompareMemberName property value of the specified element.</returns>
        public static string GetCompareMemberName(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (string)element.GetValue(CompareMemberNameProperty);
        }

        /// <summary>
        /// Sets the compare member name which is used to compare equality between the selected items
        /// and the items source items.
        /// </summary>
        /// <param name="element">The element whose compare member name is to be set.</param>
        /// <param name="value">The value to set the CompareMemberName to.</param>
        public static void SetCompareMemberName(DependencyObject element, string value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(CompareMemberNameProperty, value);
        }

        private static void OnSelectedItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox listBox = d as ListBox;
            if (listBox == null)
            {
                throw new InvalidOperationException("The ListBoxExtension.SelectedItemsSource attached property can only be applied to ListBox controls.");
            }

            // The handler is always detached first, so assigning a new list never leaves two
            // subscriptions. A null new value leaves the ListBox unsynchronized.
            listBox.SelectionChanged -= OnListBoxSelectionChanged;
            
            if (e.NewValue != null)
            {
                ListenForChanges(listBox);
            }
        }

        private static void ListenForChanges(ListBox listBox)
        {
            // Before initialization the work is deferred to the Initialized event. The one-shot
            // handler removes itself before retrying, and the retry then takes the else branch.
            if (!listBox.IsInitialized)
            {
                EventHandler handler = null;
                handler = new EventHandler((d, e) =>
                        {
                            listBox.Initialized -= handler;
                            ListenForChanges(listBox);
                        });

                listBox.Initialized += handler;
            }
            else
            {
                listBox.SelectionChanged += OnListBoxSelectionChanged; 
                ResynchList(listBox);
            }
        }

        private static void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if(listBox != null)
            {
                // While ResynchList is driving the selection, the events it raises must not modify
                // the list it is reading from.
                bool resyching = (bool)listBox.GetValue(IsResynchingPropertyKey.DependencyProperty);
                if(!resyching)
                {
                    IList list = GetSelectedItemsSource(listBox);
                    if(list != null)
                    {
                        // Removals are applied before additions. For each deselected item, only
                        // the first matching entry in the list is removed.
                        foreach(object obj in e.RemovedItems)
                        {
                            for(int i = 0; i < list.Count; i++)
                            {
                                if(Compare(listBox, list[i], obj))
                                {
                                    list.Remove(list[i]);
                                    break;
                                }
                            }
                        }

                        // An added item is appended only if no entry already matches it, so
                        // repeated events never put duplicates into the list.
                        foreach(object listItem in e.AddedItems)
                        {
                            bool itemFound = false;
                            foreach(object obj in list)
                            {
                                if (Compare(listBox, obj, listItem))
                                {
                                    itemFound = true;
                                    break;
                                }
                            }

                            if(!itemFound)
                            {
                                list.Add(listItem);
                            }
                        }
                    }

                    // This sits outside the null check on the list, so the binding source is
                    // updated even when no list is set.
                    var bindingExpression = listBox.GetBindingExpression(SelectedItemsSourceProperty);
                    if (bindingExpression != null)
                    {
                        bindingExpression.UpdateSource();
                    }
                }
            }
        }

        private static void ResynchList(ListBox listBox)
        {
            if(listBox != null)
            {
                // The guard is raised before the selection is touched and cleared again at the end
                // of the method.
                listBox.SetValue(IsResynchingPropertyKey, true);
                IList sourceList = GetSelectedItemsSource(listBox);

                // In Single mode the list may hold zero or one item. Zero clears the selection,
                // one selects the ListBox item that matches it, and two or more throw.
                if (listBox.SelectionMode == SelectionMode.Single)
                {
                    listBox.SelectedItem = null;

                    //// If sourceList is null, there's nothing to do.

                    if (sourceList != null)
                    {
                        if (sourceList.Count > 1)
                        {
                            listBox.SetValue(IsResynchingPropertyKey, false);
                            throw new InvalidOperationException("ListBox is in Single selection mode, but was given more than one selected value.");
                        }
                        else if (sourceList.Count == 1)
                        {
                            // The ListBox's own item is matched the same way multiple
                            // selection matches, so CompareMemberName is honoured here too.
                            listBox.SelectedItem = listBox.Items.Cast<object>().FirstOrDefault(listItem => Compare(listBox, sourceList[0], listItem));
                        }
                    }
                }
                else
                {
                    listBox.SelectedItems.Clear();

                    //// If sourceList is null, there's nothing to do.

                    if (sourceList != null)
                    {
                        // This walks the ListBox items rather than the source list, so list
                        // entries with no matching item are skipped and each selected object is
                        // the ListBox's own instance. For example, with items A, B and C, and a
                        // list holding objects that match B and C, the ListBox's own B and C
                        // become selected.
                        foreach (object listItem in listBox.Items)
                        {
                            foreach (object obj in sourceList)
                            {
                                if (Compare(listBox, obj, listItem))
                                {
                                    listBox.SelectedItems.Add(listItem);
                                    break;
                                }
                            }
                        }
                    }
                }

                listBox.SetValue(IsResynchingPropertyKey, false);
            }
        }

        private static bool Compare(ListBox listBox, object listItem, object obj)
        {
            var propertyName = GetCompareMemberName(listBox);
            if (string.IsNullOrEmpty(propertyName))
            {
                // With no member name set, a null list entry never matches anything.
                return listItem != null && listItem.Equals(obj);
            }
            else
            {
                // Both sides are read by name. A missing property yields null on that side, so two
                // objects that both lack the property compare equal.
                var listItemValue = GetPropertyValue(listItem, propertyName);
                var objValue = GetPropertyValue(obj, propertyName);

                return object.Equals(listItemValue, objValue);
            }
        }

        private static object GetPropertyValue(object obj, string propertyName)
        {
            // The lookup uses each object's runtime type, so items of different types match when
            // they expose a property of that name with equal values.
            PropertyInfo prop = obj.GetType().GetProperty(propertyName);
            if (prop != null)
            {
                return prop.GetValue(obj, null);
            }

            return null;
        }
    }
}
