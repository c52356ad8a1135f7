#pragma warning disable 1591

namespace Ixvatro.Vivid.Dialogs {
    
    
    /// <summary>
    /// SearchUser
    /// </summary>
    public partial class SearchUser : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 37 "..\..\Dialogs\SearchUser.xaml"
        internal System.Windows.Controls.TextBox LoginTextBox;
        
        #line default
        #line hidden
        
        
        #line 52 "..\..\Dialogs\SearchUser.xaml"
        internal System.Windows.Controls.TextBox DomainTextBox;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\Dialogs\SearchUser.xaml"
        internal System.Windows.Controls.TextBox FullNameTextBox;
        
        #line default
        #line hidden
        
        
        #line 79 "..\..\Dialogs\SearchUser.xaml"
        internal System.Windows.Controls.Button FindUserButton;
        
        #line default
        #line hidden
        
        
        #line 83 "..\..\Dialogs\SearchUser.xaml"
        internal System.Windows.Controls.Button AddUserButton;
        
        #line default
        #line hidden
        
        
        #line 86 "..\..\Dialogs\SearchUser.xaml"
        internal System.Windows.Controls.Button CancelButton;
        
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
            System.Uri resourceLocater = new System.Uri("/Vivid;component/dialogs/searchuser.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Dialogs\SearchUser.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.LoginTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 2:
            this.DomainTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 3:
            this.FullNameTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 4:
            this.FindUserButton = ((System.Windows.Controls.Button)(target));
            return;
            case 5:
            this.AddUserButton = ((System.Windows.Controls.Button)(target));
            return;
            case 6:
            this.CancelButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
