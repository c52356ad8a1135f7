/*
 * Wraps a cached cube model node as a view model. CreateViewModel picks the CubeCache or
 * CubeItemCache factory from the node's runtime type. The protected constructor stores the node
 * and its logical parent. It also registers the view model as the node's
 * PropertyChangeNotificationTarget, and Deleting clears that registration.
 */
using System.Linq;
using System.ComponentModel;

using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.ViewModel
{
    /// <summary>
    /// Base type for Ast ViewModels
    /// </summary>
    public abstract class AstNodeViewModel : Ixvatro.Windows.Controls.ViewModel.ViewModelBase
    {
        /// <summary>
        /// Create and instantiate the correct ast node view model based on the type of the ast node
        /// </summary>
        public static AstNodeViewModel CreateViewModel(AstNode astNode, Windows.Controls.ViewModel.ViewModelBase logicalParent, Windows.Controls.ViewModel.ViewModelBase treeParent)
        {
            if (astNode is CubeCache)
            {
                return CubeCacheViewModel.CreateViewModel(astNode as CubeCache, logicalParent, treeParent);
            }
            if (astNode is CubeItemCache)
            {
                return CubeItemCacheViewModel.CreateViewModel(astNode as CubeItemCache, logicalParent, treeParent);
            }
            // Any other node type yields null, so callers must check the result.
            return null;
        }

        public override void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises the change on this view model under the same property name before the base
            // handling runs.
            base.OnPropertyChanged(e.PropertyName);

            base.NotifySingletonPropertyChanged(sender, e);
        }

        void InitializeViewModel(AstNode astNode, Windows.Controls.ViewModel.ViewModelBase logicalParent)
        {
            //set the properties
            AstNode = astNode;
            // Only the logical parent is kept here; the tree parent goes to the base constructor.
            Parent = logicalParent;

            //create the binding for model property changes
            astNode.PropertyChangeNotificationTarget = this;
        }

        /// <summary>
        /// The data model that this view model wraps
        /// </summary>
        [Browsable(false)]
        public AstNode AstNode
        {
            get;
            private set;
        }

        /// <summary>
        /// Deletion is allowed when there is no node, the node has no BimlFile, or that BimlFile
        /// has no template; otherwise it is refused.
        /// </summary>
        public override bool CanDelete()
        {
            //is this node fully defined already?
            if (AstNode == null ||  AstNode.BimlFile == null || !AstNode.BimlFile.HasTemplate) return true;

            //else return false
            return false;
        }

        /// <summary>
        /// Logical parent of the data model, different from tree parent in that tree parent shares everything and logical parent is the local scope
        /// </summary>
        [Browsable(false)]
        public Windows.Controls.ViewModel.ViewModelBase Parent { get; private set; }

        public override void Deleting()
        {
            //unbind the events to the binding engine so we no longer receive updates!
            base.Deleting();
            if (AstNode != null && AstNode.PropertyChangeNotificationTarget != null)
            {
                // Detaches the view model so the node no longer reports changes to it after
                // deletion begins.
                AstNode.PropertyChangeNotificationTarget = null;
            }
        }

        /// <summary>
        /// astNode must not be null, because InitializeViewModel dereferences it to set the
        /// notification target.
        /// </summary>
        protected AstNodeViewModel(AstNode astNode, Ixvatro.Windows.Controls.ViewModel.ViewModelBase logicalParent, Ixvatro.Windows.Controls.ViewModel.ViewModelBase treeParent) : base(treeParent)
        {
            //default item ctor
            InitializeViewModel(astNode, logicalParent);
        }
    }
}
