/*
 * Base of everything a comment can carry besides its text: an image, a worksheet, a cell range, a
 * connection, a report or a commentary worksheet. Each attachment has the name shown in the
 * comment's attachment list, and opens what it points at when Display is called, as on a double
 * click in the threaded comment view. Attachments are serialized with their comment into the
 * workbook.
 */
using System;

namespace Ixvatro.Vivid.Comments
{
    [Serializable]
    public abstract class Attachment
    {
        /// <summary>
        /// Gets or sets the name shown in the attachment lists.
        /// </summary>
        public virtual string DisplayName { get; set; }

        /// <summary>
        /// Opens or shows what the attachment points at.
        /// </summary>
        public abstract void Display();
    }
}
