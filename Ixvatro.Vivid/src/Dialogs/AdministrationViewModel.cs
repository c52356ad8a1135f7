 /*
  * Backs an administration dialog that edits the organizations, roles, tags and visualizers held
  * by the default service connector, and the user membership of a chosen role or organization.
  * Selection commands from the view fill Entities from the connector's lists and replace Users
  * with the connector's membership results. The chosen role or organization is kept in
  * _roleOrOrganization for the later user commands. Add and remove commands change the connector's
  * collections, CommitExecute calls Update, and CancelExecute or ForceClose can call Sync and then
  * reload Entities. Every CanExecute returns true, so each Execute method guards itself, mostly by
  * checking the connection.
  */
 using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Ixvatro.Vivid.DataContracts;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Dialogs
{
    public class AdministrationViewModel : INotifyPropertyChanged, IContextSensitiveHelpProvider
    {
        private bool _canChangeUsers;
        private bool _hasChanges;
        private ContextManager _contextManager;
        private ObservableCollection<User>         _users;
        private ObservableCollection<Role>         _roles;
        private ObservableCollection<Organization> _organizations;
        private ObservableCollection<NamedEntity>  _entities;
        /// <summary>
        /// Role or organization last chosen in ChangeSelectionExecute; AddUserExecute hands it to
        /// the search dialog and RemoveUserExecute uses its runtime type to choose which membership
        /// to remove. It is null before any selection, or after a selection that was neither type.
        /// </summary>
        private object _roleOrOrganization;

        public AdministrationViewModel()
        {
            // Starts true; ChangeSelectionExecute turns it off only while the organization named
            // "Everyone" is selected.
            this.CanChangeUsers = true;
            this.Users = new ObservableCollection<User>();
            this.Roles = new ObservableCollection<Role>();
            this.Organizations = new ObservableCollection<Organization>();
            this.Entities = new ObservableCollection<NamedEntity>();

            // Initialize Commands
            this.EntityTypeChangeCommand = new PermissionedCommand<SelectionChangedEventArgs>(EntityTypeChangeExecute,     EntityTypeChangeCanExecute);
            this.AddEntityCommand        = new PermissionedCommand<SelectionChangedEventArgs>(AddEntityExecute,            AddEntityCanExecute);
            this.RemoveEntityCommand     = new PermissionedCommand<RoutedEventArgs>          (RemoveEntityExecute,         RemoveEntityCanExecute);
            this.ChangeSelectionCommand  = new PermissionedCommand<SelectionChangedEventArgs>(ChangeSelectionExecute,      ChangeSelectionCanExecute);
            this.CommitCommand           = new PermissionedCommand<object>(CommitExecute,           CommitCanExecute);
            this.CancelCommand           = new PermissionedCommand<object>(CancelExecute,           CancelCanExecute);
            this.AddUserCommand          = new PermissionedCommand<object>(AddUserExecute,          AddUserCanExecute);
            this.RemoveUserCommand       = new PermissionedCommand<object>(RemoveUserExecute,       RemoveUserCanExecute);

            // Read once at construction, but Commit, Cancel and ForceClose read VividGlobals again
            // on each call, and RemoveUserExecute goes through CurrentContext.ServiceConnector
            // instead of DefaultServiceConnector.
            this._contextManager = VividGlobals.VividAddIn.ContextManager;
            this.HasChanges      = false;
        }

        #region Properties
        /// <summary>
        /// These four auto-properties raise no PropertyChanged; the commands only read them to
        /// learn the current selections.
        /// </summary>
        public object UsersListSelectedItem { get; set; }
        public string EntityTypeText { get; set; }
        public object EntitySelectedItem { get; set; }
        public object EntityTypeSelectedItem { get; set; }

        /// <summary>
        /// The setter is private and only the constructor uses it; CopyToEntities refills this same
        /// instance, so bindings to Entities keep working without rebinding.
        /// </summary>
        public ObservableCollection<NamedEntity> Entities
        {
            get
            {
                return this._entities;
            }
            private set
            {
                if (value != this._entities)
                {
                    this._entities = value;
                    OnPropertyChanged("Entities");
                }
            }
        }

        /// <summary>
        /// Replaced wholesale by ChangeSelectionExecute with the collection the connector returns;
        /// PropertyChanged fires only when the reference differs.
        /// </summary>
        public ObservableCollection<User> Users
        {
            get
            {
                return this._users;
            }
            private set
            {
                if (value != this._users)
                {
                    this._users = value;
                    OnPropertyChanged("Users");
                }
            }
        }

        public ObservableCollection<Role> Roles
        {
            get
            {
                return this._roles;
            }
            private set
            {
                if (value != this._roles)
                {
                    this._roles = value;
                    OnPropertyChanged("Roles");
                }
            }
        }

        public ObservableCollection<Organization> Organizations
        {
            get
            {
                return this._organizations;
            }
            private set
            {
                if (value != this._organizations)
                {
                    this._organizations = value;
                    OnPropertyChanged("Organizations");
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter raises no PropertyChanged.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return this._hasChanges;
            }

            set
            {
                this._hasChanges = value;
            }
        }

        public bool CanChangeUsers
        {
            get
            {
                return this._canChangeUsers;
            }

            set
            {
                if (value != this._canChangeUsers)
                {
                    this._canChangeUsers = value;
                    OnPropertyChanged("CanChangeUsers");
                }
            }
        }
        #endregion

        #region Add & Remove
        
        /// <summary>
        /// Command: Entity Type Change - Change between entity types
        /// </summary>
        public PermissionedCommand<SelectionChangedEventArgs> EntityTypeChangeCommand { get; private set; }
        /// <summary>
        /// Acts only when exactly one item was added and it is a ContentControl whose Content is a
        /// type name string such as "Roles"; any other shape is ignored.
        /// </summary>
        public void EntityTypeChangeExecute(SelectionChangedEventArgs eventArgs)
        {
            if (eventArgs == null) return;
            if (eventArgs.AddedItems.Count == 1)
            {
                ContentControl cc = eventArgs.AddedItems[0] as ContentControl;
                if (cc != null)
                {
                    ReloadEntityListFromServer(cc.Content as string);
                }
            }
        }

        public bool EntityTypeChangeCanExecute(SelectionChangedEventArgs eventArgs)
        {
            return true;
        }

        /// <summary>
        /// Clears and refills the existing collection instead of assigning a new one, so the view
        /// receives Reset and Add notifications on the object it is already bound to.
        /// </summary>
        private void CopyToEntities(System.Collections.Generic.IEnumerable<NamedEntity> namedEntities)
        {
            Entities.Clear();
            foreach (NamedEntity namedEntity in namedEntities)
            {
                Entities.Add(namedEntity);
            }
        }
        /// <summary>
        /// Copies from the connector's in-memory lists. A missing or disconnected connector, a null
        /// type or an unmatched type such as "Visualizers" leaves Entities as it was.
        /// </summary>
        private void ReloadEntityListFromServer(string entityType)
        {
            if (_contextManager.DefaultServiceConnector == null || !_contextManager.DefaultServiceConnector.Connected) return;

            if (entityType != null)
            {
                switch (entityType)
                {
                    case "Organizations":
                        CopyToEntities(_contextManager.DefaultServiceConnector.Organizations);
                        break;
                    case "Roles":
                        CopyToEntities(_contextManager.DefaultServiceConnector.Roles);
                        break;
                    case "Tags":
                        CopyToEntities(_contextManager.DefaultServiceConnector.Tags);
                        break;
                }
            }
        }

        /// <summary>
        /// Command: Add Entity - Add the selected entity type
        /// </summary>
        public PermissionedCommand<SelectionChangedEventArgs> AddEntityCommand { get; private set; }
        /// <summary>
        /// The entity type comes from EntityTypeSelectedItem, not from eventArgs. Only the
        /// Organizations and Roles cases refresh Entities after the add.
        /// </summary>
        public void AddEntityExecute(SelectionChangedEventArgs eventArgs)
        {
            if (!_contextManager.DefaultServiceConnector.Connected)
                return;

            ContentControl cc = EntityTypeSelectedItem as ContentControl;
            if (cc != null)
            {
                string entityType = cc.Content as string;
                if (entityType != null)
                {
                    switch (entityType)
                    {
                        case "Organizations":
                            addNamedEntity(entityType, new Organization(), _contextManager.DefaultServiceConnector.Organizations);
                            ReloadEntityListFromServer(entityType);
                            break;
                        case "Roles":
                            addNamedEntity(entityType, new Role(), _contextManager.DefaultServiceConnector.Roles);
                            ReloadEntityListFromServer(entityType);
                            break;
                        case "Tags":
                            addNamedEntity(entityType, new Tag(), _contextManager.DefaultServiceConnector.Tags);
                            break;
                        case "Visualizers":
                            addNamedEntity(entityType, new Visualizer(), _contextManager.DefaultServiceConnector.Visualizers);
                            break;
                    }
                }
            }
        }

        public bool AddEntityCanExecute(SelectionChangedEventArgs eventArgs)
        {
            return true;
        }

        /// <summary>
        /// The default name is the type text plus the list count after the add. For example, a
        /// roles list with 3 entries gets a new entry named "Roles4".
        /// </summary>
        private static void addNamedEntity(string entityType, NamedEntity namedEntity, System.Collections.IList entityList)
        {
            int newCount = entityList.Count + 1;
            namedEntity.Name = string.Format(CultureInfo.CurrentCulture, "{0}{1}", entityType, newCount);
            entityList.Add(namedEntity);
        }

        /// <summary>
        /// Command: Remove Entity - Remove the selected entity from the Type of entity.
        /// </summary>
        public PermissionedCommand<RoutedEventArgs> RemoveEntityCommand { get; private set; }
        /// <summary>
        /// Passes the connector's list for the selected type to removeNamedEntity, which takes the
        /// entity to delete from EntitySelectedItem.
        /// </summary>
        public void RemoveEntityExecute(RoutedEventArgs eventArgs)
        {
            if (!_contextManager.DefaultServiceConnector.Connected)
                return;

            ContentControl cc = EntityTypeSelectedItem as ContentControl;
            if (cc != null)
            {
                string entityType = cc.Content as string;
                if (entityType != null)
                {
                    switch (entityType)
                    {
                        case "Organizations":
                            removeNamedEntity(_contextManager.DefaultServiceConnector.Organizations);
                            break;
                        case "Roles":
                            removeNamedEntity(_contextManager.DefaultServiceConnector.Roles);
                            break;
                        case "Tags":
                            removeNamedEntity(_contextManager.DefaultServiceConnector.Tags);
                            break;
                        case "Visualizers":
                            removeNamedEntity(_contextManager.DefaultServiceConnector.Visualizers);
                            break;
                    }
                }
            }
        }

        public bool RemoveEntityCanExecute(RoutedEventArgs eventArgs)
        {
            return true;
        }

        /// <summary>
        /// Uses the Excel window as the parent of the delete confirmation and releases its handle
        /// afterwards. A confirmed entity is removed both from the connector's list and from
        /// Entities, so the view updates without a reload; when no entity is selected nothing is
        /// removed.
        /// </summary>
        private void removeNamedEntity(System.Collections.IList entityList)
        {
            NativeWindow win32Window = Helper.GetExcelWindow();
            NamedEntity entity = EntitySelectedItem as NamedEntity;
            if (entity != null && (Helper.DeleteConfirmation(entity.Name, win32Window)))
            {
                entityList.Remove(entity);
                Entities.Remove(entity);
            }
            win32Window.ReleaseHandle();
        }
        #endregion

        #region Commit & Cancel
        /// <summary>
        /// Command: Commit - Commit the changes on the server.
        /// </summary>
        public PermissionedCommand<object> CommitCommand { get; private set; }
        /// <summary>
        /// When disconnected it only shows a message and HasChanges keeps its value. Otherwise it
        /// calls Update and then clears HasChanges.
        /// </summary>
        public void CommitExecute(object notUsed)
        {
            if (!VividGlobals.VividAddIn.ContextManager.DefaultServiceConnector.Connected)
            {
                System.Windows.Forms.MessageBox.Show("Changes not committed.  Not connected");
                return;
            }
            VividGlobals.VividAddIn.ContextManager.DefaultServiceConnector.Update();
            this.HasChanges = false;
            System.Windows.Forms.MessageBox.Show("Changes committed to server.");
        }
        public bool CommitCanExecute(object notUsed)
        {
            return true;
        }


        /// <summary>
        /// Command:  Cancel - revert to what's on the server.
        /// </summary>
        public PermissionedCommand<object> CancelCommand { get; private set; }
        /// <summary>
        /// Does nothing when disconnected or when the user declines the reset. After a confirmed
        /// Sync it reloads Entities using EntityTypeText, while the add and remove paths read
        /// EntityTypeSelectedItem.
        /// </summary>
        public void CancelExecute(object notUsed)
        {
            if (!VividGlobals.VividAddIn.ContextManager.DefaultServiceConnector.Connected)
                return;

            NativeWindow win32Window = Helper.GetExcelWindow();
            try
            {
                if (Helper.ResetConfirmation(win32Window))
                {
                    VividGlobals.VividAddIn.ContextManager.DefaultServiceConnector.Sync();
                    ReloadEntityListFromServer(EntityTypeText);
                    this.HasChanges = false;
                }
            }
            finally
            {
                win32Window.ReleaseHandle();
            }
        }
        public bool CancelCanExecute(object notUsed)
        {
            return true;
        }
        #endregion

        #region Users
        /// <summary>
        /// Command:  Add User - Launch the User selection dialog.
        /// </summary>
        public PermissionedCommand<object> AddUserCommand { get; private set; }
        /// <summary>
        /// Gives the search view model the role or organization last chosen in
        /// ChangeSelectionExecute, so the dialog works against that selection.
        /// </summary>
        public void AddUserExecute(object notUsed)
        {
            WpfHost wpfh = new WpfHost("Add User", "Add User", new SearchUser(new SearchUserViewModel(_roleOrOrganization)), true, 0.85, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
            Helper.ShowFormAsExcelChild(wpfh, true);
        }
        public bool AddUserCanExecute(object notUsed)
        {
            return true;
        }

        /// <summary>
        /// Command: Remove User - Remove the selected user.
        /// </summary>
        public PermissionedCommand<object> RemoveUserCommand { get; private set; }
        /// <summary>
        /// Organization is tested before Role, and nothing happens when the selected user or the
        /// remembered selection is missing. This method does not change the Users collection
        /// itself.
        /// </summary>
        public void RemoveUserExecute(object notUsed)
        {
            User user = UsersListSelectedItem as User;
            if (user == null) return;

            Role selectedRole             = _roleOrOrganization as Role;
            Organization selectedOrg      = _roleOrOrganization as Organization;
            
            if (selectedOrg != null)
            {
                this._contextManager.CurrentContext.ServiceConnector.RemoveUserFromOrganization(user, selectedOrg);
            }
            else if (selectedRole != null)
            { 
                 this._contextManager.CurrentContext.ServiceConnector.RemoveUserFromRole(user, selectedRole);
            }
        }
        public bool RemoveUserCanExecute(object notUsed)
        {
            return true;
        }
        #endregion

        #region Change Selection
        /// <summary>
        /// Command:  Change selected - Handle the change and update the 
        /// lists that are presented to the user.
        /// </summary>
        public PermissionedCommand<SelectionChangedEventArgs> ChangeSelectionCommand { get; private set; }
        /// <summary>
        /// CanChangeUsers is reset to true first, so moving off "Everyone" turns user changes back
        /// on. A Role is tested before an Organization. If an exception is thrown, a message is
        /// shown and Users is emptied.
        /// </summary>
        public void ChangeSelectionExecute(SelectionChangedEventArgs eventArgs)
        {
            if (eventArgs == null) return;

            try
            {
                this.CanChangeUsers = true;
                if (eventArgs.AddedItems.Count == 1)
                {
                    Role selectedRole = eventArgs.AddedItems[0] as Role;
                    if (selectedRole == null)
                    {
                        // When the item is neither a Role nor an Organization, _roleOrOrganization
                        // becomes null and Users is left unchanged.
                        Organization selectedOrg = eventArgs.AddedItems[0] as Organization;
                        this._roleOrOrganization = selectedOrg;
                        if (selectedOrg == null)
                            return;

                        // Membership of "Everyone" is still loaded below; only CanChangeUsers is
                        // turned off.
                        if (selectedOrg.Name == "Everyone")
                            this.CanChangeUsers = false;

                        Users = this._contextManager.DefaultServiceConnector.GetUsersInOrganization(selectedOrg);
                    }
                    else
                    {
                        this._roleOrOrganization = selectedRole;
                        Users = this._contextManager.DefaultServiceConnector.GetUsersInRole(selectedRole);
                    }
                }
            }
            catch (Exception)
            { 
                Users = new ObservableCollection<User>();
                System.Windows.Forms.MessageBox.Show("Could not load users for the selection.");
            }
        }
        public bool ChangeSelectionCanExecute(SelectionChangedEventArgs eventArgs)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Returns false without prompting when disconnected. Otherwise the user either commits
        /// through Update or reverts through Sync and a reload, and either way HasChanges is
        /// cleared and true is returned.
        /// </summary>
        public bool ForceClose()
        {
            // Ask whether to commit the changes or revert to what's on the server
            if (!VividGlobals.VividAddIn.ContextManager.DefaultServiceConnector.Connected)
                return false;

            NativeWindow win32Window = Helper.GetExcelWindow();
            try
            {
                if (Helper.CommitConfirmation(win32Window))
                    _contextManager.DefaultServiceConnector.Update();
                else
                {
                    _contextManager.DefaultServiceConnector.Sync();
                    ReloadEntityListFromServer(EntityTypeText);
                }
            }
            finally
            {
                win32Window.ReleaseHandle();
            }

            // Assume changes have been reverted or handled
            this.HasChanges = false;
            
            return true;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the handler is not needed here because the event is read and raised on the same
        /// call path.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        public string DocumentationPath
        {
            get { return string.Empty; }
        }
    }
}
