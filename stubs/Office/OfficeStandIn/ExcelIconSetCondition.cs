/*
 * Stand-in for Excel interop: an icon-set conditional format of the in-memory Excel, holding its
 * icon set, order flags and criteria.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// An icon-set condition; it starts with three arrows and three criteria.
    /// </summary>
    public class ExcelIconSetCondition : IconSetCondition
    {
        private readonly ExcelFormatConditions _owner;
        private readonly ExcelIconCriteria _criteria = new ExcelIconCriteria();
        private object _iconSet = new ExcelIconSet(XlIconSet.xl3Arrows);

        public ExcelIconSetCondition(ExcelFormatConditions owner)
        {
            _owner = owner;
            _criteria.Resize(3);
        }

        public bool ReverseOrder { get; set; }

        public bool ShowIconOnly { get; set; }

        public IconCriteria IconCriteria
        {
            get { return _criteria; }
        }

        /// <summary>
        /// Setting another icon set gives one criterion per icon.
        /// </summary>
        public object IconSet
        {
            get { return _iconSet; }
            set
            {
                _iconSet = value;
                ExcelIconSet iconSet = value as ExcelIconSet;
                if (iconSet != null) _criteria.Resize(iconSet.Count);
            }
        }

        public void SetFirstPriority()
        {
            _owner.MoveFirst(this);
        }
    }
}
