/*
 * Carries a raw spreadsheet icon set behind the neutral interface. The internal getter lets
 * IconSetCondition unwrap it when assigning an icon set.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
	public class IconSet : Ixvatro.ReportInterface.IconSet
	{
		private readonly Microsoft.Office.Interop.Excel.IconSet _iconSet;

		public IconSet(Microsoft.Office.Interop.Excel.IconSet iconSet)
		{
			_iconSet = iconSet;
		}

		internal Microsoft.Office.Interop.Excel.IconSet ExcelIconSet
		{
			get
			{
				return _iconSet;
			}
		}
	}
}
