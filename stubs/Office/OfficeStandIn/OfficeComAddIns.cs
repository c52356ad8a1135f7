/*
 * Stand-in for Office interop: the COM add-ins registered with the in-memory Excel. The host
 * registers them with Add.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// The COM add-ins.
    /// </summary>
    public class OfficeComAddIns : COMAddIns
    {
        private readonly List<OfficeComAddIn> _addIns = new List<OfficeComAddIn>();

        public int Count
        {
            get { return _addIns.Count; }
        }

        public OfficeComAddIn Add(string description, bool connect)
        {
            OfficeComAddIn addIn = new OfficeComAddIn(description) { Connect = connect };
            _addIns.Add(addIn);
            return addIn;
        }

        public IEnumerator GetEnumerator()
        {
            return _addIns.ToArray().GetEnumerator();
        }
    }
}
