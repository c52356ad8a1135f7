/*
 * Drives a dialog that looks up a user in Active Directory by domain and login, then adds that
 * user to either a role or an organization. The view binds Domain and Login as input and shows
 * FullName, FirstName and LastName as results. Its three commands call the Execute and CanExecute
 * methods here. FindUser fills in the name fields, and AddUser becomes possible only once a real
 * name has been found. Both AddUser and Cancel ask the view to close by setting Close.
 */
using System.ComponentModel;
using Ixvatro.Vivid.DataContracts;
using Ixvatro.Utility.ActiveDirectory;

namespace Ixvatro.Vivid.Dialogs
{

    public class SearchUserViewModel : INotifyPropertyChanged
    {
        private Role _role;
        private Organization _organization;
        private bool _close;
        private string _firstName;
        private string _lastName;
        private string _fullName;
        private string _login;
        private string _domain;

        #region Constructor/Destructor

        /// <summary>
        /// Placed in FullName when the lookup finds nothing. AddUserCanExecute compares against it
        /// to keep adding disabled.
        /// </summary>
        public static string EmptyFullName { get { return "User not found."; } }

        /// <summary>
        /// Turns true to tell the view to close. Nothing here sets it back to false.
        /// </summary>
        public bool Close
        {
            get { return _close; }
            set
            {
                if (_close != value)
                {
                    _close = value;
                    OnPropertyChanged("Close");
                }
            }
        }

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged("FirstName");
                }
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged("LastName");
                }
            }
        }

        public string FullName
        {
            get { return _fullName; }
            set
            {
                if (_fullName != value)
                {
                    _fullName = value;
                    OnPropertyChanged("FullName");
                }
            }
        }

        public string Login
        {
            get { return _login; }
            set
            {
                if (_login != value)
                {
                    _login = value;
                    OnPropertyChanged("Login");
                }
            }
        }

        public string Domain
        {
            get { return _domain; }
            set
            {
                if (_domain != value)
                {
                    _domain = value;
                    OnPropertyChanged("Domain");
                }
            }
        }


        /// <summary>
        /// Only a Role or an Organization is kept. Any other argument leaves both null, and adding
        /// then sends nothing and just closes.
        /// </summary>
        public SearchUserViewModel(object roleOrOrganization)
        {
            
            Role role = roleOrOrganization as Role;
            if (role != null)
                _role = role;

            Organization organization = roleOrOrganization as Organization;
            if (organization != null)
                _organization = organization;
            
            FindUserCommand = new PermissionedCommand<object>(FindUserExecute, FindUserCanExecute);
            AddUserCommand = new PermissionedCommand<object>(AddUserExecute, AddUserCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);

        }
        #endregion
        public PermissionedCommand<object> FindUserCommand { get; set; }
        public void FindUserExecute(object notUsed)
        {
            string userName = this.Domain + "\\" + this.Login;
            FullName = ActiveDirectoryHelper.FindName(userName);
            FirstName = ActiveDirectoryHelper.FindFirstName(userName);
            LastName = ActiveDirectoryHelper.FindLastName(userName);
            // A failed lookup shows the not-found text instead of a blank name.
            if (this.FullName == null)
                this.FullName = EmptyFullName;
        }
        public bool FindUserCanExecute(object notUsed)
        {
            return true;
        }

        public PermissionedCommand<object> AddUserCommand { get; set; }
        public void AddUserExecute(object notUsed)
        {
            // Repeats the lookup so the names sent match the current Domain and Login, even if
            // these were edited after the last search.
            FindUserCommand.Execute(null);
            if (!AddUserCanExecute(null))
                return;
            Vivid.DataContracts.User user = new Vivid.DataContracts.User();
            user.UserName = this.Domain + "\\" + this.Login;
            user.FirstName = this.FirstName;
            user.LastName = this.LastName;
            // The account name is built the same way as in FindUserExecute. The role is checked
            // before the organization.
            if (_role != null)
            {
                VividGlobals.VividAddIn.ContextManager.CurrentContext.ServiceConnector.AddUserToRole(user, _role);
            }
            else if (_organization != null)
            {
                VividGlobals.VividAddIn.ContextManager.CurrentContext.ServiceConnector.AddUserToOrganization(user, _organization);
            }

            // Close is set even when neither a role nor an organization was given.
            Close = true;
        }
        public bool AddUserCanExecute(object notUsed)
        {
            // True only after a lookup produced a real name. A null name, an empty name and the
            // not-found text all disable adding.
            return this.FullName != EmptyFullName && !string.IsNullOrEmpty(this.FullName);
        }


        public PermissionedCommand<object> CancelCommand { get; set; }
        public void CancelExecute(object notUsed)
        {
            Close = true;
        }
        public bool CancelCanExecute(object notUsed)
        {
            return true;
        }

        #region INotifyPropertyChanged Members


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
