/*
 * Labels a report with a numbered, described tag that can carry a button image through
 * IButtonImageContainer. Setters raise change notifications via NamedEntity. Equals and
 * GetHashCode depend only on TagID.
 */
using System;
using System.Runtime.Serialization;

namespace Ixvatro.Vivid.DataContracts
{
    [Serializable()]
    [DataContract]
    public class Tag : NamedEntity, IButtonImageContainer
    {
        private int _tagID;
        private string _description;
        private byte[] _buttonImage;
        private static readonly Random _tagIdRandom = new Random();

        [DataMember]
        public int TagID
        {
            get
            {
                return _tagID;
            }
            set
            {
                if (_tagID != value)
                {
                    _tagID = value;
                    OnPropertyChanged("TagID");
                }
            }
        }
        [DataMember]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        [DataMember]
        public byte[] ButtonImage
        {
            get { return _buttonImage; }
            set
            {
                // Arrays compare by reference here, so editing bytes in place and reassigning the
                // same array raises nothing.
                if (_buttonImage != value)
                {
                    _buttonImage = value;
                    OnPropertyChanged("ButtonImage");
                }
            }
        }


        public Tag()
        {
            // Random.Next returns an int from 0 to 2147483646, so a new tag gets a drawn ID
            // instead of keeping the default 0.
            int id;
            lock (_tagIdRandom)
            {
                id = _tagIdRandom.Next();
            }
            TagID = id;
        }

        public override bool Equals(object obj)
        {
            Tag tag = obj as Tag;

            if (tag != null)
                return Equals(tag);
            else
                return false;
        }

        public bool Equals(Tag tag)
        {
            return (TagID == tag.TagID);
        }

        /// <summary>
        /// Changing TagID while the tag sits in a hashed collection or is used as a key leaves it
        /// unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            return TagID.GetHashCode();
        }
    }
}
