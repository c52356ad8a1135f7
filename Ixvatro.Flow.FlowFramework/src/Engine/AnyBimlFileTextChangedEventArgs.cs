/*
 * Event data that carries a single BimlFile, set by the constructor and still writable afterwards.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Engine
{
	public class AnyBimlFileTextChangedEventArgs : EventArgs
	{	
		public BimlFile BimlFile
		{
			get;
			set;
		}
		public AnyBimlFileTextChangedEventArgs( BimlFile bimlFile )
		{
			BimlFile = bimlFile;
		}		
	}
}
