/*
 * Records one denied capability for a report, located by sheet, pivot table, cell range, cube item
 * unique name and command name, with a GlobalDeny flag and a description. It is a plain holder
 * with no logic or notification.
 */
using System;
using System.Runtime.Serialization;

namespace Ixvatro.Vivid.DataContracts
{
    [DataContract]
    public class CapabilitiesAsset
    {
        [DataMember]
        public int ReportId { get; set; }
        [DataMember]
        public string SheetName { get; set; }
        [DataMember]
        public string PivotTableName { get; set; }
        [DataMember]
        public string CellRange { get; set; }
        [DataMember]
        public String CubeItemCacheUniqueName { get; set; }
        [DataMember]
        public string CommandName { get; set; }
        [DataMember]
        public bool GlobalDeny { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
