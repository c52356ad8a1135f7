/*
 * Describes a person as a contract object: an identity number, first, last and user names, and the
 * roles and organizations the person belongs to. Scalar setters announce changes through the
 * inherited OnPropertyChanged. FullName is built from FirstName and LastName each time it is read.
 * Equals and GetHashCode rest only on UserID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Globalization;

namespace Ixvatro.Vivid.DataContracts
{
    [Serializable()]
    [DataContract]
    public class User : NamedEntity
    {
        private int _userID;
        private string _firstName;
        private string _lastName;
        private string _userName;
        private List<Role> _roles;
        private List<Organization> _organization;

        [DataMember]
        public int UserID
        {
            get
            {
                return _userID;
            }
            set
            {
                if (_userID != value)
                {
                    _userID = value;
                    OnPropertyChanged("UserID");
                }
            }
        }

        /// <summary>
        /// Not a data member and raises no change event of its own. With FirstName "A" and LastName
        /// "B" it yields "A B". A null part renders as empty, so FirstName null and LastName "B"
        /// gives " B".
        /// </summary>
        public string FullName
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}", FirstName, LastName);
            }
        }

        [DataMember]
        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged("FirstName");
                }
            }
        }
        [DataMember]
        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged("LastName");
                }
            }
        }
        [DataMember]
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// Assigning a new list, or editing the current one, raises no PropertyChanged.
        /// </summary>
        [DataMember]
        public List<Role> Roles
        {
            get { return _roles; }
            set { _roles = value; }
        }

        [DataMember]
        public List<Organization> Organizations
        {
            get { return _organization; }
            set { _organization = value; }
        }

        /// <summary>
        /// Both lists start empty so callers can add without a null check. A deserialized instance
        /// gets whatever lists the data carries, because the data contract serializer does not run
        /// this constructor.
        /// </summary>
        public User()
        {
            _roles = new List<Role>();
            _organization = new List<Organization>();
        }

        public override bool Equals(object obj)
        {
            User user = obj as User;

            if (user != null)
                return Equals(user);
            else
                return false;
        }

        /// <summary>
        /// Two users with the same UserID are equal even when their names differ.
        /// </summary>
        public bool Equals(User user)
        {
            return (UserID == user.UserID);
        }

        public override int GetHashCode()
        {
            return UserID.GetHashCode();
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
