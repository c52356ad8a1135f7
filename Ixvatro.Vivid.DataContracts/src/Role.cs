/*
 * Describes a role that users and reports refer to, with a description and a button image,
 * arranged as a tree through Parent and Children. Scalar setters announce changes via NamedEntity,
 * but the tree links do not. Equality and hashing use only RoleID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixvatro.Vivid.DataContracts
{
    [Serializable()]
    [DataContract]
    public class Role : NamedEntity,
        IButtonImageContainer
    {
        private int _roleID;
        private string _description;
        private byte[] _buttonImage;
        private static readonly Random _idGenerator = new Random();

        [DataMember]
        public int RoleID
        {
            get
            {
                return _roleID;
            }
            set
            {
                if (_roleID != value)
                {
                    _roleID = value;
                    OnPropertyChanged("RoleID");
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
                if (_buttonImage != value)
                {
                    _buttonImage = value;
                    OnPropertyChanged("ButtonImage");
                }
            }
        }

        /// <summary>
        /// Parent and Children are set independently: assigning one never updates the other, so
        /// callers must keep both sides consistent.
        /// </summary>
        [DataMember]
        public Role Parent { get; set; }
        [DataMember]
        public List<Role> Children { get; set; }

        /// <summary>
        /// Children starts empty, and RoleID gets a random non-negative int rather than keeping the
        /// default 0.
        /// </summary>
        public Role()
        {
            int id;
            lock (_idGenerator)
                id = _idGenerator.Next();
            RoleID = id;
            Children = new List<Role>();
        }

        public override bool Equals(object obj)
        {
            Role role = obj as Role;

            if (role != null)
                return Equals(role);
            else
                return false;
        }

        /// <summary>
        /// Name, Description and tree position play no part: two roles with equal RoleID match.
        /// </summary>
        public bool Equals(Role role)
        {
            return (RoleID == role.RoleID);
        }

        public override int GetHashCode()
        {
            return RoleID.GetHashCode();
        }
    }
}
