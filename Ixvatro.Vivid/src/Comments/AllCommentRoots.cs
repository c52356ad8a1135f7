/*
 * Keeps a list of comment roots, each tied to the asset it belongs to, and a private flat list of
 * every comment and reply built from those roots for display. Any add, remove or clear on AllRoots
 * runs Flatten, and enumerating the object also runs Flatten first, so readers always see the
 * current tree. Filtering, glyph refresh, unread collection and cleanup are all passed on to each
 * root in turn, in AllRoots order. IsGlobalView is mirrored to a ribbon toggle button and
 * announced through PropertyChanged, and the flattening subscription is re-attached after
 * deserialization.
 */
namespace Ixvatro.Vivid.Comments
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Windows.Controls;

    #region Public Classes

    /// <summary>
    /// Contains a list of all the top level comments (i.e. the Published property is false).
    /// This class flattens the comment tree into a list to make it easier to display them 
    /// all in WPF.
    /// </summary>
    [Serializable]
    public class AllCommentRoots : IEnumerable<Comment>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Auto-Implemented Properties

        /// <summary>
        /// Gets or sets AllRoots.
        /// A collection that ties every comment back to its parent object, which is probably a table.
        /// For example, if we want to see all comments associated with a certain table or view, we'll
        /// access it through this collection.
        /// </summary>
        public ObservableCollection<Comments> AllRoots
        {
            get;
            // Only the constructor assigns this, so the CollectionChanged subscription made there
            // always belongs to the collection in use; replacing the collection would stop
            // automatic flattening.
            private set;
        }

        /// <summary>
        /// Gets or sets FlattenedComments.
        /// A collection that flattening every comment (and reply) such that we may display all comments
        /// together, flattening the hierarchical structure of comment and reply.
        /// </summary>
        ObservableCollection<Comment> FlattenedComments
        {
            // Has no access modifier, so it is private; outside code reaches it only by
            // enumerating, and Flatten rebuilds it from scratch.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets OldPublished.
        /// A datetime object that stores when our previous publish occurred.
        /// </summary>
        public DateTime OldPublished
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets CurrentPublished.
        /// A datetime object that stores when our current publish occurred.
        /// </summary>
        public DateTime CurrentPublished
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets LastCommentsLookedAt.
        /// </summary>
        public Comments LastCommentsLookedAt
        {
            get;
            set;
        }

        #endregion

        #region Properties

        bool _isGlobalView = false;

        /// <summary>
        /// Gets or sets IsGlobalView.
        /// Whether the comment pane is in global view mode (and what to display when it is in that mode)
        /// or whether the comment pane is in a certain table node (and print only comments for that table).
        /// </summary>
        public bool IsGlobalView
        {
            get { return _isGlobalView; }
            // Only a real change updates the ribbon button and raises the event, so setting the
            // same value again, for example from the button's own handler, does nothing.
            set { if (_isGlobalView != value) { _isGlobalView = value; Globals.Ribbons.VividRibbon.CommentPaneToggleButton.Checked = _isGlobalView; OnPropertyChanged("IsGlobalView"); } }
        }

        #endregion

        #region Interface Implementations
        #region INotifyPropertyChanged

        /// <summary>
        /// The event's backing field is left out of serialization, so subscribers are not saved
        /// with the comments and the handler is null after deserialization until someone subscribes
        /// again.
        /// </summary>
        [field: NonSerialized]
        private event PropertyChangedEventHandler PropertyChangedHandler;
        public event PropertyChangedEventHandler PropertyChanged { add { PropertyChangedHandler += value; } remove { PropertyChangedHandler -= value; } }
        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the handler to a local first so a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChangedHandler;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region INotifyCollectionChanged
        [field: NonSerialized]
        private event NotifyCollectionChangedEventHandler CollectionChangedHandler;

        public virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChangedHandler != null)
                CollectionChangedHandler(this, e);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged { add { CollectionChangedHandler += value; } remove { CollectionChangedHandler -= value; } }
        #endregion
        #endregion

        #region Constructors

        public AllCommentRoots()
        {
            FlattenedComments = new ObservableCollection<Comment>();
            AllRoots = new ObservableCollection<Comments>();
            // Both publish times start at DateTime.MinValue, and nothing in this class changes
            // them afterwards.
            OldPublished = DateTime.MinValue;
            CurrentPublished = DateTime.MinValue;

            // Hooks AllRoots so every change to it, including the Reset raised by Clear, rebuilds
            // FlattenedComments.
            AllRoots.CollectionChanged += new NotifyCollectionChangedEventHandler(AllRoots_CollectionChanged);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Clean up function that removes all added comments from memory.
        /// </summary>
        public void CleanUp()
        {
            // Each root cleans itself up before the list is cleared; the Clear then triggers
            // Flatten, which leaves FlattenedComments empty.
            foreach (Comments comments in AllRoots)
            {
                comments.CleanUp();
            }

            AllRoots.Clear();
        }

        /// <summary>
        /// Filters the text displayed in the comment tree such that we only see
        /// the comments we well using the given filterText.
        /// </summary>
        /// <param name="filterText"></param>
        public void Filter(string filterText)
        {
            // Each root applies the filter itself; the flat list is not rebuilt here.
            foreach (Comments comments in AllRoots)
            {
                comments.Filter(filterText);
            }
        }

        public void RepopulateGlyphs()
        {
            foreach (Comments comments in AllRoots)
            {
                // Skips null entries and roots with no asset, so only roots tied to an asset get a
                // glyph.
                if (comments != null && comments.AssociatedAsset != null)
                {
                    comments.AssociatedAsset.AddGlyph();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A callback that is called whenever we have added a table to the AllRoots object.
        /// Usually trigger because we have added a user comment on a table node that doesn't
        /// have comments.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllRoots_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only changes to AllRoots itself reach this, so replies added inside an existing root
            // show up only when Flatten runs again, for example on the next enumeration.
            Flatten();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        // This section ensures that when we deserialize the object
        // we reattach the event handlers so that we get notified on a new
        // comment being added or removed.
        [OnDeserialized]
        private void ReattachNotificationHandlers(StreamingContext context)
        {
            // The handler is re-attached only when the current app domain's friendly name contains
            // "Vivid.vsto"; in any other domain, changes to AllRoots no longer rebuild the flat
            // list, although enumeration still flattens.
            string friendlyName = Thread.GetDomain().FriendlyName;
            // We don't attach events when serializing in this case.
            if (!friendlyName.Contains("Vivid.vsto"))
            {
                return;
            }

            AllRoots.CollectionChanged += new NotifyCollectionChangedEventHandler(AllRoots_CollectionChanged);
        }

        #endregion

        #region Public Helper Methods

        /// <summary>
        /// Gets the single comment root associated with the given asset.
        /// </summary>
        /// <param name="asset"></param>
        /// <returns></returns>
        public Comments GetCommentWithAsset(Asset asset)
        {
            // Linear search that returns the first match. A root with no asset matches only a null
            // asset, so GetCommentWithAsset(null) returns the first asset-less root. A root that
            // throws is skipped, and null means no root matched.
            foreach (Comments comments in AllRoots)
            {
                try
                {
                    if (comments.AssociatedAsset != null)
                    {
                        // Equals is called on the stored asset, so that asset's own equality
                        // decides the match.
                        if (!comments.AssociatedAsset.Equals(asset)) continue;
                        return comments;
                    }
                    else
                    {
                        if(asset == null) return comments;
                    }
                }
                catch (Exception)
                {
                    // This exception can occur because one of our metadata mappings may have moved
                    // the comments into the (null) version of the comments just before we look it up.
                    // Hence, just continue and search for the proper asset.
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all the new comments that the user hasn't read yet.
        /// </summary>
        public List<Comment> GetNewComments()
        {
            // Builds a new list on each call, with each root's unread comments added in AllRoots
            // order.
            List<Comment> newComments = new List<Comment>();

            foreach (Comments comments in this.AllRoots)
            {
                newComments.AddRange(comments.GetNewComments());
            }

            return newComments;
        }

        public void Flatten()
        {
            // Clearing first stops comments from being listed twice; each root then appends its
            // own comments and replies to the shared list.
            FlattenedComments.Clear();

            foreach (Comments comments in AllRoots)
            {
                comments.Flatten(FlattenedComments);
            }
        }

        #endregion
        #region IEnumerable Members

        /// <summary>
        /// Flattens before each enumeration. Because any AllRoots change clears and refills the
        /// same list, AllRoots must not change while a caller is enumerating.
        /// </summary>
        public IEnumerator<Comment> GetEnumerator()
        {
            Flatten();
            return this.FlattenedComments.GetEnumerator();
        }

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator flattens first as well, so both kinds of enumeration see the
        /// same current list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            Flatten();
            return this.FlattenedComments.GetEnumerator();
        }

        #endregion
        #endregion
    }
    #endregion
}
