/*
 * Wraps a ConstructedLevelCache model for display in a tree and a property grid. It exposes the
 * model's associated attribute hierarchy as an editable property and names the context menu used
 * for it. The base LevelCacheViewModel receives the same model and parents first, and this class
 * then stores the typed model and the menu name.
 */
namespace Ixvatro.Vivid.ViewModel
{
    using System;
    using System.ComponentModel;
    using Ixvatro.Windows.Controls.ViewModel;
    using Ixvatro.Vivid.Model;

    public class ConstructedLevelCacheViewModel : LevelCacheViewModel
    {
        /// <summary>
        /// Factory that simply forwards to the public constructor.
        /// </summary>
        public static ConstructedLevelCacheViewModel CreateViewModel(ConstructedLevelCache constructedLevelCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new ConstructedLevelCacheViewModel(constructedLevelCache, logicalParent, treeParent);
        }

        private void InitializeViewModel(ConstructedLevelCache constructedLevelCache, ViewModelBase logicalParent)
        {
            this.ConstructedLevelCache = constructedLevelCache;
            this.ContextMenuName = "ConstructedLevelCacheContextMenu";
        }

        /// <summary>
        /// Hidden from the property grid; the attribute hierarchy below is the visible, editable
        /// face of the model.
        /// </summary>
        [Browsable(false)]
        public ConstructedLevelCache ConstructedLevelCache { get; private set; }
        [Browsable(true)]
        [DisplayName("Associated Attribute Hierarchy")]
        public AttributeCache AssociatedAttributeHierarchy
        {
            get
            {
                return this.ConstructedLevelCache.AssociatedAttributeHierarchy;
            }

            // Writes straight through to the model and raises no change notification from here.
            set
            {
                this.ConstructedLevelCache.AssociatedAttributeHierarchy = value;
            }
        }

        public ConstructedLevelCacheViewModel(ConstructedLevelCache constructedLevelCache, ViewModelBase logicalParent, ViewModelBase treeParent) :
            base(constructedLevelCache, logicalParent, treeParent)
        {
            // Runs after the base constructor, so ConstructedLevelCache is still null while the
            // base initializes.
            this.InitializeViewModel(constructedLevelCache, logicalParent);
        }
    }
}
