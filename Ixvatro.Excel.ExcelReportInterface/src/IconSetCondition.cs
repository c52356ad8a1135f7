/*
 * Adds icon-set behaviour to the format-condition adapter by wrapping the spreadsheet's icon-set
 * condition. Icon sets and criteria are converted to and from adapter wrappers.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
	public class IconSetCondition : FormatCondition, Ixvatro.ReportInterface.IIconSetCondition
	{
		private readonly Microsoft.Office.Interop.Excel.IconSetCondition _iconSetCondition;

		public IconSetCondition(Microsoft.Office.Interop.Excel.IconSetCondition iconSetCondition)
		{
			_iconSetCondition = iconSetCondition;
		}

		public override void SetFirstPriority()
		{
			if (_iconSetCondition == null) return;
			_iconSetCondition.SetFirstPriority();
		}

		public bool ReverseOrder
		{
			get
			{
				// Getters throw ArgumentException when no condition is wrapped, while setters
				// silently ignore the value.
				if (_iconSetCondition == null) throw new ArgumentException("ReverseOrder");
				return _iconSetCondition.ReverseOrder;
			}
			set
			{
				if (_iconSetCondition == null) return;
				_iconSetCondition.ReverseOrder = value;
			}
		}

		public bool ShowIconOnly
		{
			get
			{
				if (_iconSetCondition == null) throw new ArgumentException("ShowIconOnly");
				return _iconSetCondition.ShowIconOnly;
			}
			set
			{
				if (_iconSetCondition == null) return;
				_iconSetCondition.ShowIconOnly = value;
			}
		}

		public Ixvatro.ReportInterface.IconCriteria IconCriteria
		{
			get
			{
				if (_iconSetCondition == null) throw new ArgumentException("IconSetCondition");
				return new IconCriteria(_iconSetCondition.IconCriteria);
			}
		}

		public Ixvatro.ReportInterface.IconSet IconSet
		{
			get
			{
				if (_iconSetCondition == null) throw new ArgumentException("IconSetCondition");
				// The untyped icon set is cast with as, so a value of any other type is wrapped as
				// null.
				return new IconSet(_iconSetCondition.IconSet as Microsoft.Office.Interop.Excel.IconSet);
			}
			set
			{
				if (_iconSetCondition == null) return;

				// Only an IconSet from this adapter can be unwrapped. Other implementations and
				// null leave the condition's icon set unchanged.
				var iconSet = value as IconSet;

				if (iconSet != null)
				{
					_iconSetCondition.IconSet = iconSet.ExcelIconSet;
				}
			}
		}
	}
}
