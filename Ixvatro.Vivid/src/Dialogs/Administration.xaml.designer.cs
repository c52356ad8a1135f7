#pragma warning disable 1591

namespace Ixvatro.Vivid.Dialogs {
    
    
    /// <summary>
    /// Administration
    /// </summary>
    public partial class Administration : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 19 "..\..\Dialogs\Administration.xaml"
        internal Ixvatro.Vivid.Dialogs.Administration AdministrationUserControl;
        
        #line default
        #line hidden
        
        
        #line 23 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Input.KeyBinding F1KeyBinding;
        
        #line default
        #line hidden
        
        
        #line 60 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.ComboBox entityTypeComboBox;
        
        #line default
        #line hidden
        
        
        #line 64 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.Button addEntityButton;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.Button removeEntityButton;
        
        #line default
        #line hidden
        
        
        #line 77 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.ListView entityListView;
        
        #line default
        #line hidden
        
        
        #line 94 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.TextBox entityNameEdit;
        
        #line default
        #line hidden
        
        
        #line 101 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.TextBox entityDescriptionEdit;
        
        #line default
        #line hidden
        
        
        #line 103 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.ListBox UsersListBox;
        
        #line default
        #line hidden
        
        
        #line 108 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.Button AddUserButton;
        
        #line default
        #line hidden
        
        
        #line 112 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.Button RemoveUserButton;
        
        #line default
        #line hidden
        
        
        #line 117 "..\..\Dialogs\Administration.xaml"
        internal System.Windows.Controls.Button administrationCommitButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Vivid;component/dialogs/administration.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Dialogs\Administration.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.AdministrationUserControl = ((Ixvatro.Vivid.Dialogs.Administration)(target));
            return;
            case 2:
            this.F1KeyBinding = ((System.Windows.Input.KeyBinding)(target));
            return;
            case 3:
            this.entityTypeComboBox = ((System.Windows.Controls.ComboBox)(target));
            
            #line 60 "..\..\Dialogs\Administration.xaml"
            this.entityTypeComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.entityTypeComboBox_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 4:
            this.addEntityButton = ((System.Windows.Controls.Button)(target));
            return;
            case 5:
            this.removeEntityButton = ((System.Windows.Controls.Button)(target));
            return;
            case 6:
            this.entityListView = ((System.Windows.Controls.ListView)(target));
            
            #line 77 "..\..\Dialogs\Administration.xaml"
            this.entityListView.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.entityListView_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 7:
            this.entityNameEdit = ((System.Windows.Controls.TextBox)(target));
            return;
            case 8:
            this.entityDescriptionEdit = ((System.Windows.Controls.TextBox)(target));
            return;
            case 9:
            this.UsersListBox = ((System.Windows.Controls.ListBox)(target));
            return;
            case 10:
            this.AddUserButton = ((System.Windows.Controls.Button)(target));
            return;
            case 11:
            this.RemoveUserButton = ((System.Windows.Controls.Button)(target));
            return;
            case 12:
            this.administrationCommitButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
