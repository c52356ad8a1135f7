/*
 * Describes an organization that users and reports belong to, with a description and a button
 * image, and nests organizations as a tree through Parent and Children. Scalar setters announce
 * changes via NamedEntity; the tree links and list contents do not. Equality and hashing use only
 * OrganizationID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Ixvatro.Vivid.DataContracts
{
    [Serializable()]
    [DataContract]
    public class Organization : NamedEntity,
        IButtonImageContainer
    {
        private int _organizationID;
        private string _description;
        private byte[] _buttonImage;
        private static readonly Random _idRandom = new Random();

        [DataMember]
        public int OrganizationID
        {
            get
            {
                return _organizationID;
            }
            set
            {
                if (_organizationID != value)
                {
                    _organizationID = value;
                    OnPropertyChanged("OrganizationID");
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
                // Reference comparison: only a different array instance raises the event.
                if (_buttonImage != value)
                {
                    _buttonImage = value;
                    OnPropertyChanged("ButtonImage");
                }
            }
        }

        /// <summary>
        /// Setting Parent does not add this node to the parent's Children, nor the reverse, so
        /// callers must keep both sides in step.
        /// </summary>
        [DataMember]
        public Organization Parent { get; set; }
        [DataMember]
        public List<Organization> Children { get; set; }

        /// <summary>
        /// A new organization gets a random non-negative ID and an empty Children list.
        /// </summary>
        public Organization()
        {
            int id;
            lock (_idRandom)
            {
                id = _idRandom.Next();
            }
            OrganizationID = id;
            Children = new List<Organization>();
        }

        public override bool Equals(object obj)
        {
            Organization organization = obj as Organization;

            if (organization != null)
                return Equals(organization);
            else
                return false;
        }

        public bool Equals(Organization organization)
        {
            return (OrganizationID == organization.OrganizationID);
        }

        /// <summary>
        /// Changing OrganizationID while the organization is stored in a hashed set or used as a
        /// key leaves the entry unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            return OrganizationID.GetHashCode();
        }
    }
}
