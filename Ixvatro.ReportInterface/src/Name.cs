/*
 * Abstract wrapper for a workbook name, bound by Initialize, exposing its text and referenced
 * range.
 */
using System;

namespace Ixvatro.ReportInterface
{
	public abstract class Name
	{
		public abstract Name Initialize(object name);

		public abstract Range RefersToRange { get; }

		public abstract string NameValue
		{
			get;
			set;
		}
	}
}
