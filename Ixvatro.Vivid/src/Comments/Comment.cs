/*
 * Holds one threaded comment on a report item together with its replies, which form a tree of
 * Comment objects under a Comments container reached through RootComment. The body is kept as a
 * XAML package stream that is loaded into a FlowDocument on demand, and its plain text is cached
 * in CommentText for searching. Filter, GetNewComments, Flatten and CleanUp all recurse
 * depth-first through Replies. Any add or remove in a Replies list makes the container's
 * AllCommentRoot raise a Reset, so bound views rebuild. Binary serialization skips the
 * FlowDocument and the filter state, and a deserialization hook reattaches the Replies handler.
 */
namespace Ixvatro.Vivid.Comments
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Windows;
    using System.Windows.Documents;

    /// <summary>
    /// Most UI-facing properties raise PropertyChanged only when the value actually changes;
    /// RichTextFlowDocument and RichTextStream raise it on every assignment.
    /// </summary>
    [Serializable]
    public class Comment : INotifyPropertyChanged
    {
        // local reference that speeds up fetching the RootComment, since it changes rarely
        private Comments _rootComment;

        // this is not serialized
        [NonSerialized]
        private FlowDocument richTextFlowDocument;
        /// <summary>
        /// Plain-text copy of the rich body; when it is null or empty and a stream exists, it is
        /// rebuilt from richTextStream on the next read.
        /// </summary>
        private string commentText;
        /// <summary>
        /// Serialized XAML package bytes of the body; the non-serialized FlowDocument is recreated
        /// from these.
        /// </summary>
        private MemoryStream richTextStream;
        private Visibility showCommentEditBox;

        // these are not serialized
        [NonSerialized]
        private FilterState commentFilterState;

        /// <summary>
        /// Binary deserialization does not run this constructor, which is why
        /// ReattachNotificationHandlers hooks the Replies handler again.
        /// </summary>
        public Comment()
        {
            this.RichTextFlowDocument = new FlowDocument();
            this.Attachments = new ObservableCollection<Attachment>();
            this.Replies = new ObservableCollection<Comment>();
            this.ShowCommentEditBox = Visibility.Collapsed;
            // Once this handler is attached, every change to Replies needs RootComment to resolve
            // to a container, because the handler dereferences its AllCommentRoot.
            this.Replies.CollectionChanged += this.Replies_CollectionChanged;
        }

        private void Replies_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A reply has been removed or added, so we simply update the entire list
            this.RootComment.AllCommentRoot.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        public string CommentAuthorName { get; set; }

        public string CommentAuthorDomain { get; set; }

        public DateTime CommentDateTime { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// Only a top-level comment stores the container directly; a reply walks up ParentComment
        /// to the topmost comment and caches that comment's RootComment. If the top comment has
        /// none yet, null is returned and nothing is cached, so the walk repeats on the next read.
        /// </summary>
        public Comments RootComment
        {
            get
            {
                if (this._rootComment != null)
                {
                    return this._rootComment;
                }

                if (this.ParentComment != null)
                {
                    Comment p = this.ParentComment;
                    while (p.ParentComment != null)
                    {
                        p = p.ParentComment;
                    }
                    this._rootComment = p.RootComment;
                }

                return this._rootComment;
            }

            set
            {
                this._rootComment = value;
            }
        }

        public Comment ParentComment { get; set; }

        public FlowDocument RichTextFlowDocument
        {
            get
            {
                return this.richTextFlowDocument;
            }

            set
            {
                this.richTextFlowDocument = value;
                this.OnPropertyChanged("RichTextFlowDocument");
                // Replacing the document also replaces the cached text with the new document's
                // contents.
                this.CommentText = new TextRange(this.richTextFlowDocument.ContentStart, this.richTextFlowDocument.ContentEnd).Text;
            }
        }

        public string CommentText
        {
            get
            {
                // Lazy rebuild: when no text is cached but a stream holds the body, the document
                // is loaded and its text is cached before returning.
                if (string.IsNullOrEmpty(this.commentText) && this.richTextStream != null)
                {
                    this.MakeRichText();
                    this.CommentText = new TextRange(this.richTextFlowDocument.ContentStart, this.richTextFlowDocument.ContentEnd).Text;
                }

                return this.commentText;
            }

            set
            {
                if (value != this.commentText)
                {
                    this.commentText = value;
                    this.OnPropertyChanged("CommentText");
                }
            }
        }

        public MemoryStream RichTextStream
        {
            get
            {
                return this.richTextStream;
            }

            set
            {
                this.richTextStream = value;
                // Assigning a stream immediately reloads the FlowDocument from it, so the stream
                // must hold XamlPackage data.
                FlowDocument loadedDocument = this.MakeRichText();
                if (loadedDocument != null)
                {
                    this.CommentText = new TextRange(loadedDocument.ContentStart, loadedDocument.ContentEnd).Text;
                }
                this.OnPropertyChanged("RichTextStream");
            }
        }

        public ObservableCollection<Attachment> Attachments { get; private set; }

        public ObservableCollection<Comment> Replies { get; private set; }

        public Visibility ShowCommentEditBox
        {
            get
            {
                return this.showCommentEditBox;
            }

            set
            {
                if (value != this.showCommentEditBox)
                {
                    this.showCommentEditBox = value;
                    this.OnPropertyChanged("ShowCommentEditBox");
                }
            }
        }

        public FilterState CommentFilterState
        {
            get
            {
                return this.commentFilterState;
            }

            set
            {
                if (value != this.commentFilterState)
                {
                    this.commentFilterState = value;
                    this.OnPropertyChanged("CommentFilterState");
                }
            }
        }

        // INotifyPropertyChanged members
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        // encapsulated for subclasses
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Clears bottom-up so every descendant list is emptied; each Clear raises a Reset on that
        /// Replies list, which in turn resets the container's AllCommentRoot.
        /// </summary>
        public void CleanUp()
        {
            foreach (Comment r in this.Replies)
            {
                r.CleanUp();
            }

            this.Replies.Clear();
        }

        public override string ToString()
        {
            return this.Subject != null ? this.Subject : "Root";
        }

        public bool Filter(string filterText)
        {
            // Starting collapsed means a comment shows only if it, its asset or one of its replies
            // matches.
            this.CommentFilterState = FilterState.Collapsed;

            // If there is no filtering, make all comments viewable and all assets (default coloring)
            if (string.IsNullOrEmpty(filterText))
            {
                this.CommentFilterState = FilterState.Viewable;
            }
            else
            {
                if ((this.CommentAuthorName != null && this.CommentAuthorName.Contains(filterText)) || 
                    (this.Subject != null && this.Subject.Contains(filterText)) ||
                    (this.CommentText != null && this.CommentText.Contains(filterText)))
                {
                    this.CommentFilterState = FilterState.Highlighted;
                }

                // An asset match overrides a text match: a comment whose subject and associated
                // asset both contain the filter ends Viewable, not Highlighted. Contains is
                // ordinal and case-sensitive.
                if (this.RootComment != null && this.RootComment.AssociatedAsset.ToString().Contains(filterText))
                {
                    this.CommentFilterState = FilterState.Viewable;
                }
            }

            var viewableReplies = false;
            // Every reply is filtered even after one has matched, so each subtree gets its own
            // state.
            foreach (Comment r in this.Replies)
            {
                if (r.Filter(filterText))
                {
                    viewableReplies = true;
                }
            }

            // A collapsed parent of a visible reply becomes Viewable so the reply has a path to
            // display under.
            if (viewableReplies && this.CommentFilterState == FilterState.Collapsed)
            {
                this.CommentFilterState = FilterState.Viewable;
            }

            return this.CommentFilterState != FilterState.Collapsed;
        }

        /// <summary>
        /// A reply leaves its parent's Replies, which raises the Reset; a top-level comment leaves
        /// the container's RootComments, and removing the last one deletes the container too. The
        /// comment's own replies stay attached to it.
        /// </summary>
        public void Delete()
        {
            this.ShowCommentEditBox = Visibility.Collapsed;

            if (this.ParentComment != null)
            {
                this.ParentComment.Replies.Remove(this);
            }
            else if (this.RootComment != null)
            {
                this.RootComment.RootComments.Remove(this);

                if (this.RootComment.RootComments.Count == 0)
                {
                    this.RootComment.Delete();
                }
            }
        }

        /// <summary>
        /// Collects, in pre-order, this comment and every descendant dated strictly after
        /// AllCommentRoot.OldPublished; a comment stamped exactly at that time is not new, while a
        /// new reply under an old comment is still included.
        /// </summary>
        internal List<Comment> GetNewComments()
        {
            List<Comment> newComments = new List<Comment>();

            if (this.CommentDateTime > this.RootComment.AllCommentRoot.OldPublished)
            {
                newComments.Add(this);
            }

            foreach (var reply in this.Replies)
            {
                newComments.AddRange(reply.GetNewComments());
            }

            return newComments;
        }

        /// <summary>
        /// Returns null without touching the document when there is no stream; otherwise Load
        /// replaces the whole content, because the range spans from start to end.
        /// </summary>
        public FlowDocument MakeRichText()
        {
            if (this.RichTextStream == null)
            {
                return null;
            }

            // After deserialization the document field is null, so one is created here; going
            // through the setter also resets CommentText.
            if (this.RichTextFlowDocument == null)
            {
                this.RichTextFlowDocument = new FlowDocument();
            }

            TextRange range = new TextRange(this.RichTextFlowDocument.ContentStart, this.RichTextFlowDocument.ContentEnd);
            range.Load(this.RichTextStream, DataFormats.XamlPackage);

            return this.RichTextFlowDocument;
        }

        /// <summary>
        /// Appends depth-first in pre-order, so each comment comes before its replies: a root with
        /// replies A (which has reply A1) and B yields root, A, A1, B.
        /// </summary>
        public void Flatten(ObservableCollection<Comment> list)
        {
            list.Add(this);

            foreach (Comment cmt in this.Replies)
            {
                cmt.Flatten(list);
            }
        }

        /// <summary>
        /// Runs after binary deserialization. Outside the add-in's application domain the handler
        /// stays unhooked, so reply changes there never reach AllCommentRoot.
        /// </summary>
        [OnDeserialized]
        private void ReattachNotificationHandlers(StreamingContext context)
        {
            if (!Thread.GetDomain().FriendlyName.Contains("Vivid.vsto"))
            {
                // We do not support this functionality in the console app (at this time)
                return;
            }

            this.Replies.CollectionChanged += this.Replies_CollectionChanged;
        }
    }
}
