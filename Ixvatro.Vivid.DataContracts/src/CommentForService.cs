/*
 * Plain binary-serializable record of one comment, holding the author name and domain, time,
 * subject and text, with no change notification. The static property returns a fixed namespace
 * string.
 */
using System;

namespace Ixvatro.Vivid.DataContracts
{
    [Serializable()]
    public class CommentForService
    {
        public static string CommentForServiceNamespace
        {
            get { return "urn:commentForServiceIxvatro.com"; }
        }
        public string CommentAuthorName { get; set; }
        public string CommentAuthorDomain { get; set; }
        public DateTime CommentDateTime { get; set; }
        public string Subject { get; set; }
        public string CommentText { get; set; }
    }
}
