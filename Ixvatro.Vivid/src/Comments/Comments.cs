/*
 * Holds the root comment threads attached to one asset and registered in an AllCommentRoots
 * collection. Filter recomputes a three-state CommentFilterState from the asset text and recurses
 * into each root comment, raising PropertyChanged when the state changes. CleanUp and Delete
 * release the asset, and GetNewComments and Flatten gather comments from every root. The type is
 * serializable, with the filter state and the event excluded.
 */
namespace Ixvatro.Vivid.Comments {
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System;
    
    
    [Serializable()]
    public class Comments : INotifyPropertyChanged
    {
        /// <summary>
        /// Not serialized; the state is recomputed by Filter rather than stored.
        /// </summary>
        [NonSerialized]
        private FilterState commentFilterState;

		public Comments(Asset associatedAsset, AllCommentRoots allComments)
		 {
			 this.RootComments = new ObservableCollection<Comment>();
			 this.AssociatedAsset = associatedAsset;
			 this.AllCommentRoot = allComments;
		 }

        public AllCommentRoots AllCommentRoot {get; set;}
        public Asset AssociatedAsset { get; set; }
        public string AssetName { get; set; }
        public string AssetType { get; set; }
        public ObservableCollection<Comment> RootComments { get; private set; }
        
        /// <summary>
        /// The event's backing field is excluded from serialization so subscribers are not written
        /// out with the comments.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        
        public FilterState CommentFilterState
        {
            get
            {
                return commentFilterState;
            }
            set
            {
                // PropertyChanged fires only when the state actually changes.
                if (value != commentFilterState)
                {
                    commentFilterState = value;
                    OnPropertyChanged("CommentFilterState");
                }
            }
        }

        /// <summary>
        /// Cleans each root comment, disposes the asset, then clears the asset fields and the
        /// roots; unlike Delete, it leaves this object registered in AllCommentRoot.
        /// </summary>
        public void CleanUp()
        {
            foreach (Comment comment in RootComments)
            {
                comment.CleanUp();
            }

            if (AssociatedAsset != null)
            {
                AssociatedAsset.Dispose();
            }
            AssociatedAsset = null;
            AssetName = null;
            AssetType = null;
            RootComments.Clear();
    }

        /// <summary>
        /// An empty filter makes the set Viewable. Otherwise the asset's ToString text is tested
        /// with case-sensitive Contains: a hit gives Highlighted, a miss Collapsed. Every root
        /// comment is filtered either way so each updates its own state, and a visible child lifts
        /// Collapsed to Viewable but never lowers Highlighted. Returns false only when the final
        /// state is Collapsed.
        /// </summary>
        public bool Filter(string filterText)
        {
            CommentFilterState = FilterState.Collapsed;

            if (String.IsNullOrEmpty(filterText))
            {
                CommentFilterState = FilterState.Viewable;
            }
            else
            {
                if (AssociatedAsset != null && AssociatedAsset.ToString().Contains(filterText))
                {
                    CommentFilterState = FilterState.Highlighted;
        }
            }

            bool childViewable = false;
            foreach (Comment comment in RootComments)
            {
                if (comment.Filter(filterText))
                {
                    childViewable = true;
    }
            }

            if (childViewable)
            {
                if (CommentFilterState == FilterState.Collapsed)
                {
                    CommentFilterState = FilterState.Viewable;
                }
            }
            
            if (CommentFilterState == FilterState.Collapsed) 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes this set from the shared roots and disposes its asset; the asset reference and
        /// root comments are left in place.
        /// </summary>
        public void Delete()
        {
            if (AllCommentRoot != null)
            {
                AllCommentRoot.AllRoots.Remove(this);
            }
            if(AssociatedAsset != null) 
            {
                AssociatedAsset.Dispose();
            }
            
        }

        #region Methods

        /// <summary>
        /// Collects the new comments of every root thread, in root order, into one list.
        /// </summary>
        internal List<Comment> GetNewComments()
        {
            List<Comment> commentList = new List<Comment>();

            foreach (Comment comment in RootComments)
            {
                commentList.AddRange(comment.GetNewComments());
    }

            return commentList;
        }

        /// <summary>
        /// Appends the comments of every root to the caller's list, leaving the walk of each thread
        /// to that root's Flatten.
        /// </summary>
        public void Flatten(ObservableCollection<Comment> list)
        {
            foreach (Comment com in RootComments)
            {
                com.Flatten(list);
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raises PropertyChanged with the given name only when there are subscribers.
        /// </summary>
        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
        }

        #endregion
    }
}
