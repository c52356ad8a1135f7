/*
 * Shows a symbol table as seen from one tier: enumeration and lookups yield only items whose file
 * belongs to a tier below Tier. The filter is applied on every read, so changing Tier changes what
 * the next read sees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Utility
{
    public class TierFilteredSymbolTable : IEnumerable<IReferenceableItem>
    {
        private readonly SymbolTable _symbolTable;

        public TierFilteredSymbolTable(SymbolTable symbolTable)
        {
            _symbolTable = symbolTable;
        }

        public int Tier { get; set; }

        public IEnumerable<IReferenceableItem> this[Type type]
        {
            get { return _symbolTable[type].Where(IsVisible).ToList(); }
        }

        public IReferenceableItem this[Type type, string scopedName]
        {
            get
            {
                var item = _symbolTable[type, scopedName];
                return item != null && IsVisible(item) ? item : null;
            }
        }

        public IEnumerator<IReferenceableItem> GetEnumerator()
        {
            return _symbolTable.Where(IsVisible).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private bool IsVisible(IReferenceableItem item)
        {
            return item.BimlFile != null && item.BimlFile.Tier < Tier;
        }
    }
}
