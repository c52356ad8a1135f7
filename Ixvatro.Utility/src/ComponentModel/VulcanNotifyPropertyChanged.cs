/*
 * Base of every model object that reports its changes. A single-valued change is raised three
 * ways: as PropertyChanged for data binding, as SingletonPropertyChanged on the object, and as the
 * static AnySingletonPropertyChanged that an engine uses to see changes anywhere in the model.
 * Collection-valued changes go the same way through CollectionPropertyChanged and
 * AnyCollectionPropertyChanged. Two global switches turn the whole infrastructure off
 * (DisableAllChangedEventInfrastructure) or let read-only items be changed
 * (OverrideReadOnlyFrameworkItems).
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// Change notification base with per-object and model-wide events.
    /// </summary>
    public abstract class VulcanNotifyPropertyChanged : IVulcanNotifyPropertyChanged
    {
        /// <summary>
        /// While true, no change event is raised by any object and no weak listener is added.
        /// </summary>
        public static bool DisableAllChangedEventInfrastructure { get; set; }

        /// <summary>
        /// While true, property setters change items even when IsAstNodeReadOnly is true.
        /// </summary>
        public static bool OverrideReadOnlyFrameworkItems { get; set; }

        /// <summary>
        /// Raised for a single-valued change of any object; the sender is the changed object.
        /// </summary>
        public static event EventHandler<VulcanPropertyChangedEventArgs> AnySingletonPropertyChanged;

        /// <summary>
        /// Raised for a collection-valued change of any object; the sender is the owning object.
        /// </summary>
        public static event EventHandler<VulcanCollectionPropertyChangedEventArgs> AnyCollectionPropertyChanged;

        /// <summary>
        /// Raised for every change, for data binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after a single-valued property of this object changed.
        /// </summary>
        public event EventHandler<VulcanPropertyChangedEventArgs> SingletonPropertyChanged;

        /// <summary>
        /// Raised after a collection held by a property of this object changed.
        /// </summary>
        public event EventHandler<VulcanCollectionPropertyChangedEventArgs> CollectionPropertyChanged;

        /// <summary>
        /// False here; items that follow the state of their file override it.
        /// </summary>
        public virtual bool IsAstNodeReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Raises the change of a single-valued property on all three events.
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        /// <param name="oldValue">Value before the change</param>
        /// <param name="newValue">Value after the change</param>
        protected void VulcanOnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            if (DisableAllChangedEventInfrastructure)
            {
                return;
            }

            var e = new VulcanPropertyChangedEventArgs(propertyName, oldValue, newValue);

            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
            if (SingletonPropertyChanged != null)
            {
                SingletonPropertyChanged(this, e);
            }
            if (AnySingletonPropertyChanged != null)
            {
                AnySingletonPropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the change of the collection held by the named property on the collection
        /// events, and PropertyChanged for the property itself.
        /// </summary>
        /// <param name="propertyName">Name of the collection property</param>
        /// <param name="e">The change raised by the collection</param>
        protected void VulcanOnCollectionPropertyChanged(string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (DisableAllChangedEventInfrastructure)
            {
                return;
            }

            var args = new VulcanCollectionPropertyChangedEventArgs(propertyName, e);

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            if (CollectionPropertyChanged != null)
            {
                CollectionPropertyChanged(this, args);
            }
            if (AnyCollectionPropertyChanged != null)
            {
                AnyCollectionPropertyChanged(this, args);
            }
        }

        /// <summary>
        /// Subscribes handler to the CollectionPropertyChanged event of source without letting
        /// source keep the handler's target alive; once that target is collected the subscription
        /// removes itself.
        /// </summary>
        /// <param name="source">Object whose collection changes are wanted</param>
        /// <param name="handler">Handler to call</param>
        protected void AddWeakEventListener(VulcanNotifyPropertyChanged source, EventHandler<VulcanCollectionPropertyChangedEventArgs> handler)
        {
            if (DisableAllChangedEventInfrastructure)
            {
                return;
            }

            MethodInfo method = handler.Method;
            var target = handler.Target == null ? null : new WeakReference(handler.Target);
            EventHandler<VulcanCollectionPropertyChangedEventArgs> forward = null;
            forward = (sender, e) =>
            {
                object receiver = target == null ? null : target.Target;
                if (target != null && receiver == null)
                {
                    source.CollectionPropertyChanged -= forward;
                    return;
                }

                method.Invoke(receiver, new[] { sender, e });
            };
            source.CollectionPropertyChanged += forward;
        }

        /// <summary>
        /// Applies a collection change to a composite collection that gathers the items of several
        /// collections: added items are appended when not yet present, removed and cleared items
        /// are taken out, replaced items are swapped, and moves change nothing.
        /// </summary>
        /// <param name="compositeCollection">The gathering collection</param>
        /// <param name="e">The change of one of the gathered collections</param>
        public static void VulcanCompositeCollectionChanged(IList compositeCollection, VulcanCollectionPropertyChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                return;
            }

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    compositeCollection.Remove(item);
                }
            }

            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    if (!compositeCollection.Contains(item))
                    {
                        compositeCollection.Add(item);
                    }
                }
            }
        }
    }
}
