/*
 * Holds one phase workflow configuration and presents it at a single tier. The symbol table and
 * phase workflow views are created lazily on first read, take the current tier at that moment, and
 * are cached. Setting Tier then pushes the new value into whichever views already exist, so cached
 * views follow later tier changes. DefinedAstNodes instead builds a fresh view on each call, and
 * every other member forwards unchanged to the wrapped configuration.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Resources;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.CoreModel;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow
{
    public class TierFilteredPhaseWorkflowConfiguration : ITierFilteredRootItem
    {
        #region Members Declaration



        private PhaseWorkflowConfiguration _phaseWorkflowConfiguration;
        #endregion


        #region Interface
        private void InitializeAstNode(IRootItem rootItem)
        {
            // Callers must pass a PhaseWorkflowConfiguration: the as-cast leaves the field null
            // for any other root item, and every member below dereferences it.
            _phaseWorkflowConfiguration = rootItem as PhaseWorkflowConfiguration;
        }

        #endregion

        #region Symbol Table

        private TierFilteredSymbolTable _symbolTable;

        public TierFilteredSymbolTable SymbolTable
        {
            get
            {
                // The initializer copies the tier current at first access; later changes reach
                // this cached view only through the Tier setter.
                return _symbolTable ?? (_symbolTable = new TierFilteredSymbolTable(_phaseWorkflowConfiguration.SymbolTable)
                {
                    Tier = Tier
                });
            }
        }

        #endregion

        #region Tier Support
        private int _tier;

        public int Tier
        {
            get { return _tier; }
            set
            {
                // Returning early on an unchanged value skips re-pushing the same tier into the
                // cached views.
                if (_tier == value) return;
                _tier = value;
                // Only views already built are updated; a view created later reads Tier in its own
                // initializer instead.
                if (_symbolTable != null) _symbolTable.Tier = _tier;

                if (_phaseWorkflows != null) _phaseWorkflows.Tier = _tier;
            }
        }
        #endregion

        #region Direct Tier Mappings

        public PhaseWorkflow DefaultPhaseWorkflow 
        {
            get
            {
                // Returned as-is, with no tier filtering, unlike PhaseWorkflows.
                return _phaseWorkflowConfiguration.DefaultPhaseWorkflow;
            }
        }
        
        private TierFilteredVulcanCollection<PhaseWorkflow> _phaseWorkflows;
        public TierFilteredVulcanCollection<PhaseWorkflow> PhaseWorkflows 
        {
            get
            {
                return _phaseWorkflows ?? (_phaseWorkflows = new TierFilteredVulcanCollection<PhaseWorkflow>(_phaseWorkflowConfiguration.PhaseWorkflows)
                {
                    Tier = Tier
                });
            }
        }




        #endregion

        #region Tier Filtered Function Mappings

        public TierFilteredVulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // A new view is built per call, so changing Tier afterwards does not alter a
            // collection already handed out. For example, a view taken at tier 2 keeps tier 2
            // after Tier is set to 3.
            return new TierFilteredVulcanCollection<IFrameworkItem>(_phaseWorkflowConfiguration.DefinedAstNodes()) { Tier = Tier };
        }

        public System.Xml.Linq.XName GetXObjectName()
        {
            return _phaseWorkflowConfiguration.GetXObjectName();
        }

        #endregion
        #region Direct Function Mappings

        public IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return _phaseWorkflowConfiguration.BindingScopeBoundaries();
        }

        public bool IsRootCollection(object collection)
        {
            return _phaseWorkflowConfiguration.IsRootCollection(collection);
        }

        public bool IsRootCollectionObjectType(Type type)
        {
            return _phaseWorkflowConfiguration.IsRootCollectionObjectType(type);
        }

        public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
        {
            return _phaseWorkflowConfiguration.IsRootCollectionObject(frameworkItem);
        }

        public String GetRootCollectionName(IFrameworkItem frameworkItem)
        {
            return _phaseWorkflowConfiguration.GetRootCollectionName(frameworkItem);
        }

        #endregion

        #region IRootItem


        public String RootItemXsdName
        {
            get
            {
                return _phaseWorkflowConfiguration.RootItemXsdName;
            }
        }

        #endregion


        public TierFilteredPhaseWorkflowConfiguration(IRootItem rootItem)
        {
            // Tier stays at its default of 0 until a caller sets it.
            InitializeAstNode(rootItem);
        }
    }
}
