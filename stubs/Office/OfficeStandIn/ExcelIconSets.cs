/*
 * Stand-in for Excel interop: the icon sets of an in-memory workbook, one for each XlIconSet
 * value, found by 1-based position or by that value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The built-in icon sets.
    /// </summary>
    public class ExcelIconSets : IconSets
    {
        private readonly List<ExcelIconSet> _iconSets = new List<ExcelIconSet>();

        public ExcelIconSets()
        {
            foreach (XlIconSet iconSet in Enum.GetValues(typeof(XlIconSet))) _iconSets.Add(new ExcelIconSet(iconSet));
        }

        public int Count
        {
            get { return _iconSets.Count; }
        }

        public object this[object Index]
        {
            get
            {
                if (Index is XlIconSet) return _iconSets.Find(s => s.Id == (XlIconSet)Index);
                int index = Arguments.ToInt(Index, 0);
                if (index < 1 || index > _iconSets.Count) throw Arguments.BadIndex(Index);
                return _iconSets[index - 1];
            }
        }
    }
}
