/*
 * Wraps one cube field of an OLAP-backed pivot table. Its type and subtype classify it as set,
 * measure or hierarchy, and the subtype distinguishes attribute, KPI part and similar kinds.
 * Settable orientation, position, caption and current page control where and how it appears.
 * CreatePivotFields populates the PivotFields the field exposes.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class CubeField
    {
        public abstract CubeField Initialize(object cubeField);
        public abstract CubeFieldType CubeFieldType
        {
            get;
        }

        public abstract CubeFieldSubtype CubeFieldSubtype
        {
            get;
        }

        public abstract bool EnableMultiplePageItems { get; set; }

        /// <summary>
        /// An integer here, whereas PivotField.Position is a double.
        /// </summary>
        public abstract int Position { get; set; }

        public abstract string Name
        {
            get;
        }

        public abstract string Caption { get; set; }

        public abstract PivotFieldOrientation Orientation { get; set; }

        public abstract string CurrentPageName { get; set; }

        public abstract PivotFields PivotFields
        {
            get;
        }

        public abstract void CreatePivotFields();
        public abstract string Value
        {
            get;
        }
    }
}
