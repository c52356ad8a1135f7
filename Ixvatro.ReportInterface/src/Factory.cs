namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// The VSTO factory class.
	/// </summary>
	public abstract class Factory
	{
		/// <summary>
		/// Gets the application.
		/// </summary>
		/// <returns></returns>
		public abstract Application GetApplication();

		/// <summary>
		/// Gets the worksheet.
		/// </summary>
		/// <returns></returns>
		public abstract Worksheet GetWorksheet();
	}
}
